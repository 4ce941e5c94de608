/*
 * Shows a warning page whose Continue button is enabled only while the consent checkbox is
 * checked, and passes Continue and Home clicks to the handlers the host assigns. When the control
 * loads, its text comes from the translation table, with the backup term set in bold inside the
 * main paragraph.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Rebecca.Pages
{
    /// <summary>
    /// This page aims for UCRD
    /// </summary>
    public partial class UcrdPreWarningPage : UserControl
    {
        /// <summary>
        /// Assigned by the host; called with null sender and null arguments.
        /// </summary>
        public EventHandler _postContinue;

        public EventHandler _HomeButtonEvent;

        public UcrdPreWarningPage()
        {
            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format(@"--- start ---"));
            InitializeComponent();

            // Fix UI font issue
            string LanguageSetting = TranslationManager.Lang;
            // Traditional Chinese locales get a different font family and normal weight on all
            // five text controls.
            if ((LanguageSetting == "zh-hk") || (LanguageSetting == "zh-tw") || (LanguageSetting == "zh-tz"))
            {
                FontFamily fontJh = new FontFamily("Microsoft JhengHei");
                _Para01.FontFamily = fontJh;
                _allowText.FontFamily = fontJh;
                _continueButton.FontFamily = fontJh;
                _HomeButton.FontFamily = fontJh;
                _Subtitle.FontFamily = fontJh;

                _Para01.FontWeight = FontWeights.Normal;
                _allowText.FontWeight = FontWeights.Normal;
                _continueButton.FontWeight = FontWeights.Normal;
                _HomeButton.FontWeight = FontWeights.Normal;
                _Subtitle.FontWeight = FontWeights.Normal;
            }

            // Set continue button disabled
            _continueButton.IsEnabled = false;
        }

        /// <summary>
        /// The checkbox state alone drives the button. The constructor starts the button disabled,
        /// so consent must be given first.
        /// </summary>
        private void _allowCheckbox_Checked(object sender, RoutedEventArgs e)
        {
            _continueButton.IsEnabled = true;
        }

        private void _allowCheckbox_Unchecked(object sender, RoutedEventArgs e)
        {
            _continueButton.IsEnabled = false;
        }

        private void _continueButton_Click(object sender, RoutedEventArgs e)
        {
            // BeginInvoke queues the handler on the UI dispatcher, so it runs after this click
            // handler returns. Nothing happens when no handler is set.
            if (_postContinue != null)
                this.Dispatcher.BeginInvoke(
                _postContinue, null, null);
        }

        private void _HomeButton_Click(object sender, RoutedEventArgs e)
        {
            if (_HomeButtonEvent != null)
                this.Dispatcher.BeginInvoke(
                _HomeButtonEvent, null, null);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
			_HomeButton.Content =     TranslationManager.GetString(634);
			_Subtitle.Text =          TranslationManager.GetString(601);

            string StrPara01 = TranslationManager.GetString(602);
            string Backup = TranslationManager.GetString(645);
            // String 602 holds "00" where the backup term goes. Example: "Please 00 now" with the
            // term "back up" splits into ["Please ", " now"] and is shown as Run, Bold("back up"),
            // Run. Any other place the term appears in the text is also set in bold.
            StrPara01 = StrPara01.Replace("00", Backup);
            string[] segments = StrPara01.Split(new string[] { Backup }, StringSplitOptions.None);
            _Para01.Inlines.Clear();
            _Para01.Inlines.Add(new Run(segments[0]));
            for (int i = 1; i < segments.Length; i++)
            {
                Bold boldtext = new Bold();
                boldtext.Inlines.Add(Backup);
                _Para01.Inlines.Add(boldtext);
                _Para01.Inlines.Add(new Run(segments[i]));
            }

			_allowText.Text =         TranslationManager.GetString(603);
			_continueButton.Content = TranslationManager.GetString(604);
		}
    }
}
