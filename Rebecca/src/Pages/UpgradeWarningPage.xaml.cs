/*
 * Fills the page with translated text and, for some languages, swaps the fonts. The click handlers
 * then pass control to whichever handlers the host has stored in the public fields. Those fields
 * are read only at click time, so they can be set at any point before a click.
 */
namespace Rebecca.Pages
{
    using System;
    using System.Windows.Controls;
    using System.Windows;
    using System.Windows.Media;

    public partial class UpgradeWarningPage : UserControl
    {
        /// <summary>
        /// These are plain delegate fields rather than events, so assigning one replaces any
        /// earlier handler, and a null field makes its button do nothing.
        /// </summary>
        public EventHandler _OkButtonEvent;
        public EventHandler _CancelButtonEvent;

        public UpgradeWarningPage()
        {
            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format("--- start ---"));

            this.InitializeComponent();

            #region processing ui
            switch (TranslationManager.Lang)
            {
                case "zh-hk":
                case "zh-tw":
                case "zh-tz":
                    {
                        FontFamily fontFamily = new FontFamily("Microsoft JhengHei");
                        _Para01.FontFamily = fontFamily;
                        _OK.FontFamily = fontFamily;
                        _Cancel.FontFamily = fontFamily;
                        _Subtitle.FontFamily = fontFamily;

                        // Normal weight overrides the Bold set in the XAML. Other languages keep
                        // the XAML's font and weight.
                        _Para01.FontWeight = FontWeights.Normal;
                        _OK.FontWeight = FontWeights.Normal;
                        _Cancel.FontWeight = FontWeights.Normal;
                        _Subtitle.FontWeight = FontWeights.Normal;
                    }
                    break;
            }

            _Subtitle.Text = TranslationManager.GetString(StringResources.Id.IDS_RESOURCE_UPGRADE_WARNING);
            // The two strings are joined with a blank line between them, so they appear as two
            // paragraphs in the wrapping text block.
            _Para01.Text = string.Format("{0}\n\n{1}", TranslationManager.GetString(StringResources.Id.IDS_RESOURCE_UPGRADE_WARNING_1), TranslationManager.GetString(StringResources.Id.IDS_RESOURCE_UPGRADE_WARNING_2));
            _OK.Content = TranslationManager.GetString(StringResources.Id.IDS_RESOURCE_UPGRADE_WARNING_BTN);
            _Cancel.Content = TranslationManager.GetString(StringResources.Id.IDS_RESOURCE_CANCEL);
            #endregion processing ui

        }

        private void _OK_Click(object sender, RoutedEventArgs e)
        {
            // BeginInvoke queues the handler to run after this click handler returns, passing a
            // null sender and null event args.
            if (null != _OkButtonEvent)
                this.Dispatcher.BeginInvoke(_OkButtonEvent, null, null);
        }

        private void _Cancel_Click(object sender, RoutedEventArgs e)
        {
            if (null != _CancelButtonEvent)
                this.Dispatcher.BeginInvoke(_CancelButtonEvent, null, null);
        }

    }
}
