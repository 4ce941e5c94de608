/*
 * Builds a catalog heading whose text comes from the constructor argument; when
 * TranslationManager.Lang is zh-hk, zh-tw or zh-tz, the title first switches to the font family
 * named in the code at normal weight.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Rebecca.Managers;

namespace Rebecca.Controls
{
    public partial class SwListBoxCatalog : UserControl
    {
        public SwListBoxCatalog(string title)
        {
            InitializeComponent();
            // font family
            string lang = TranslationManager.Lang;
            if (lang == "zh-hk"
                || lang == "zh-tw"
                || lang == "zh-tz")
            {
                FontFamily ff = new FontFamily("Microsoft JhengHei");
                _title.FontFamily = ff;
                _title.FontWeight = FontWeights.Normal;
            }

            // Set Title
            _title.Text = title;
        }
    }
}
