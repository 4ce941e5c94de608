/*
 * One column block of the menu: an icon and a title over the menu entries added to it. The icon
 * comes as the PNG bytes of a program resource (Properties.Resources.icon_help and the like).
 */
using System;
using System.IO;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Rebecca.Controls
{
    public partial class MenuGroup : UserControl
    {
        public MenuGroup(string title, byte[] icon)
        {
            InitializeComponent();

            string lang = TranslationManager.Lang;
            if (lang == "zh-hk" || lang == "zh-tw" || lang == "zh-tz")
            {
                _Title.FontFamily = new FontFamily("Microsoft JhengHei");
                _Title.FontWeight = System.Windows.FontWeights.Normal;
            }

            _Title.Text = title;
            _Icon.Source = ToImageSource(icon);
        }

        /// <summary>
        /// Adds an entry below the ones already in the group.
        /// </summary>
        public void AddMenuEntry(MenuEntry entry)
        {
            _EntryPanel.Children.Add(entry);
        }

        /// <summary>
        /// Decodes the PNG bytes of a resource; null (no icon) when they cannot be decoded.
        /// </summary>
        private static ImageSource ToImageSource(byte[] png)
        {
            try
            {
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = new MemoryStream(png);
                image.EndInit();
                image.Freeze();
                return image;
            }
            catch (Exception ex)
            {
                LogManager.LogException("MenuGroup.ToImageSource", ex);
                return null;
            }
        }
    }
}
