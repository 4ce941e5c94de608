/*
 * Shows the confirmation step that comes before removal, with localized text, an agreement
 * checkbox that gates the Continue button, and buttons that hand control back to the host. The
 * host passes the constructor flag and assigns the three public EventHandler fields. Clicks queue
 * those handlers on the dispatcher instead of calling them directly. If the flag says recovery
 * media already exists, the create-media prompt panel is taken out of the layout and a different
 * first paragraph is shown.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Media;

namespace Rebecca.Pages
{
    public partial class RemoveRPPage : UserControl
    {
        /// <summary>
        /// The host sets these after construction. While a field is null, clicking its button does
        /// nothing.
        /// </summary>
        public EventHandler _HomeButtonEvent = null;
        public EventHandler _CreateRecoveryMediaEvent = null;
        public EventHandler _ContinueEvent = null;

        /// <summary>
        /// HasCreatedRecoveryMedia decides which first paragraph appears and whether the
        /// create-media panel stays in the layout.
        /// </summary>
        public RemoveRPPage(bool HasCreatedRecoveryMedia)
        {
            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, String.Format("--- start ---"));
            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, String.Format("    [IN] HasCreatedRecoveryMedia = {0}", HasCreatedRecoveryMedia));

            InitializeComponent();

            string lang = TranslationManager.Lang;
            // For these three language codes, every text element switches to Microsoft JhengHei at
            // normal weight, replacing whatever font and weight it had.
            if (lang == "zh-hk" || lang == "zh-tw" || lang == "zh-tz")
            {
                FontFamily ffChinese;
                ffChinese = new FontFamily("Microsoft JhengHei");
                _Para01.FontFamily = ffChinese;
                _Para02Pre.FontFamily = ffChinese;
                _Para02Post.FontFamily = ffChinese;
                _allowText.FontFamily = ffChinese;
                _HomeButton.FontFamily = ffChinese;
                _continueButton.FontFamily = ffChinese;
                _Subtitle.FontFamily = ffChinese;
                _Para01.FontWeight = FontWeights.Normal;
                _Para02Pre.FontWeight = FontWeights.Normal;
                _Para02Post.FontWeight = FontWeights.Normal;
                _allowText.FontWeight = FontWeights.Normal;
                _HomeButton.FontWeight = FontWeights.Normal;
                _continueButton.FontWeight = FontWeights.Normal;
                _Subtitle.FontWeight = FontWeights.Normal;
            }

            // Continue starts disabled, and checking the agreement box enables it. UpdateLayout
            // forces a layout pass right away so the new state is applied at once.
            this._continueButton.IsEnabled = false;
            this._continueButton.UpdateLayout();

            _HomeButton.Content = TranslationManager.GetString(102);
            _Subtitle.Text = TranslationManager.GetString(300);
            if (HasCreatedRecoveryMedia)
            {
                // Removing the panel from the StackPanel's children drops it from layout entirely,
                // so the items below move up. String 312 is then used in place of 304.
                this.stackPanel.Children.Remove(this._CreateRecoveryMediaMsgPanel);
                _Para01.Text = TranslationManager.GetString(312);
            }
            else
            {
                _Para01.Text = TranslationManager.GetString(304);
            }
            _allowText.Text = TranslationManager.GetString(302);
            _continueButton.Content = TranslationManager.GetString(303);
            _CreateRecoveryMediaButton.Content = TranslationManager.GetString(309);

            // String 305 holds a "00" placeholder where the create-media button sits inline. For
            // example, if 305 is "Please 00 first." and 309 is "create media", then str becomes
            // "Please create media first.", pos is 7, Pre gets "Please " and Post gets " first.".
            // The split happens at the first occurrence of p00.
            string str = TranslationManager.GetString(305);
            string p00 = TranslationManager.GetString(309);
            str = str.Replace("00", p00);

            int pos = str.IndexOf(p00);

            if (pos >= 0)
            {
                _Para02Pre.Text = str.Substring(0, pos);
                _Para02Post.Text = str.Substring(pos + p00.Length);
            }
            else
            {
                // If the placeholder is missing, the whole sentence goes onto the button and both
                // surrounding text blocks are emptied, so the sentence still appears exactly once.
                LogManager.LogMsg(LogManager.E_LEVEL.EXCEPTION, String.Format("\"00\" is not part of item 305"));
                _CreateRecoveryMediaButton.Content = str;
                _Para02Pre.Text = "";
                _Para02Post.Text = "";
            }

            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, String.Format("--- end ---"));
        }

        private void _CreateRecoveryMediaButton_Click(object sender, RoutedEventArgs e)
        {
            if (_CreateRecoveryMediaEvent != null)
            {
                // BeginInvoke queues the handler on the UI thread and returns at once, so the
                // host's handler runs after this click handler finishes. Both sender and event
                // args arrive as null.
                this.Dispatcher.BeginInvoke(_CreateRecoveryMediaEvent, null, null);
            }
        }

        private void _AgreeCheckbox_Checked(object sender, RoutedEventArgs e)
        {
            this._continueButton.IsEnabled = true;
            this._continueButton.UpdateLayout();
        }

        private void _AgreeCheckbox_Unchecked(object sender, RoutedEventArgs e)
        {
            this._continueButton.IsEnabled = false;
            this._continueButton.UpdateLayout();
        }

        private void _continueButton_Click(object sender, RoutedEventArgs e)
        {
            LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, String.Format("Continue button in remove RP page is clicked."));

            if (_ContinueEvent != null)
            {
                this.Dispatcher.BeginInvoke(_ContinueEvent, null, null);
            }
        }

        private void _HomeButton_Click(object sender, RoutedEventArgs e)
        {
            if (_HomeButtonEvent != null)
            {
                this.Dispatcher.BeginInvoke(_HomeButtonEvent, null, null);
            }
        }
    }
}
