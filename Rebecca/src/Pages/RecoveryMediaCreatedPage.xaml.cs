/*
 * Code-behind for a success page that shows translated text plus a caller-supplied reason and
 * forwards its OK and Home button clicks to handlers assigned by the page's owner.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Rebecca.Pages
{
	public partial class RecoveryMediaCreatedPage : UserControl
	{
        /// <summary>
        /// Handlers set by the page's owner; while one is null, the matching button click does
        /// nothing.
        /// </summary>
        public EventHandler _OKButtonEvent;
        public EventHandler _HomeButtonEvent;

        public RecoveryMediaCreatedPage(string reason)
		{
            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format("--- start ---"));
            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format("    [IN] reason = {0}", reason));

            InitializeComponent();

            string culture = TranslationManager.Lang;
            // For these culture codes the text elements and the OK button switch to Microsoft
            // JhengHei at normal weight.
            if (culture == "zh-hk" || culture == "zh-tw" || culture == "zh-tz")
            {
                System.Windows.Media.FontFamily theFontFamily = new System.Windows.Media.FontFamily("Microsoft JhengHei");
                _Para01.FontFamily = theFontFamily;
                _Para02.FontFamily = theFontFamily;
                _OKButton.FontFamily = theFontFamily;

                _Subtitle.FontFamily = theFontFamily;
                _Para01.FontWeight = System.Windows.FontWeights.Normal;
                _Para02.FontWeight = System.Windows.FontWeights.Normal;
                _OKButton.FontWeight = System.Windows.FontWeights.Normal;
                _Subtitle.FontWeight = System.Windows.FontWeights.Normal;
            }

            _Subtitle.Text = TranslationManager.GetString(StringId.CREATION_SUCCEEDED);
            // The reason text is shown exactly as given, without translation.
            _Para01.Text = reason;
            _Para02.Text = TranslationManager.GetString(StringId.YOU_CAN_CLOSE_THIS_DIALOG);
          
            _OKButton.Content = TranslationManager.GetString(StringId.OK);
            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format("--- end ---"));
		}

        private void _OKButton_Click(object sender, RoutedEventArgs e)
        {
            if(_OKButtonEvent == null)
            {
                return;
            }

            // BeginInvoke queues the handler on the page's dispatcher with null sender and
            // arguments, so it runs after this click handler returns rather than inside it.
            Dispatcher.BeginInvoke(_OKButtonEvent, null, null);
        }

        private void _HomeButton_Click(object sender, RoutedEventArgs e)
        {
            if(_HomeButtonEvent == null)
            {
                return;
            }

            Dispatcher.BeginInvoke(_HomeButtonEvent, null, null);
        }


	}
}
