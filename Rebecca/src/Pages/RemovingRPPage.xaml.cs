/*
 * Shows progress while the removal runs, then shows the outcome. The constructor sets up a waiting
 * state: texts are localized, Home is disabled, the second paragraph and Continue are hidden, and
 * the loading animation starts. Once the control is loaded, a BackgroundWorker runs
 * Director.Worker_RemoveRecoveryPartition off the UI thread. Its completion handler stops the
 * animation, picks the success or failure text and reveals the buttons. Home and Continue both
 * raise the same host handler.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Media;
using System.ComponentModel;

namespace Rebecca.Pages
{
    public partial class RemovingRPPage : UserControl
    {
        /// <summary>
        /// Both Home and Continue raise this handler. While it is null, neither button does
        /// anything.
        /// </summary>
        public EventHandler _HomeButtonEvent = null;

        private DispatcherTimer _Timer = new DispatcherTimer();

        public RemovingRPPage()
        {
            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, String.Format("--- start ---"));
            InitializeComponent();

            string lang = TranslationManager.Lang;
            if (lang == "zh-hk" || lang == "zh-tw" || lang == "zh-tz")
            {
                FontFamily ffChinese;
                ffChinese = new FontFamily("Microsoft JhengHei");
                _Para01.FontFamily = ffChinese;
                _Para02.FontFamily = ffChinese;
                _HomeButton.FontFamily = ffChinese;
                _continueButton.FontFamily = ffChinese;
                _Subtitle.FontFamily = ffChinese;
                _Para01.FontWeight = FontWeights.Normal;
                _Para02.FontWeight = FontWeights.Normal;
                _HomeButton.FontWeight = FontWeights.Normal;
                _continueButton.FontWeight = FontWeights.Normal;
                _Subtitle.FontWeight = FontWeights.Normal;
            }

            _HomeButton.Content = TranslationManager.GetString(102);
            _Subtitle.Text = TranslationManager.GetString(300);
            _Para01.Text = TranslationManager.GetString(306);
            _Para02.Text = TranslationManager.GetString(307);
            _continueButton.Content = TranslationManager.GetString(303);
            // Home stays disabled, and Para02 and Continue stay hidden, until the worker
            // completes. This way neither button can be used while removal is in progress.
            _HomeButton.IsEnabled = false;
            _Para02.Visibility = Visibility.Hidden;
            _continueButton.Visibility = Visibility.Hidden;

            _LoadingView.Visibility= Visibility.Visible;
            _LoadingAni.Visibility = Visibility.Visible;
            _LoadingAni.StartAnimation();
            

            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, String.Format("--- end ---"));
        }

        private void worker_StopAniCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            _HomeButton.IsEnabled = true;
            _Para02.Visibility = Visibility.Visible;
            _continueButton.Visibility = Visibility.Visible;
            _LoadingView.Visibility = Visibility.Hidden;
            _LoadingAni.Visibility = Visibility.Hidden;
        }

        private void _HomeButton_Click(object sender, RoutedEventArgs e)
        {
            if (_HomeButtonEvent != null)
            {
                this.Dispatcher.BeginInvoke(_HomeButtonEvent, null, null);
            }
        }

        /// <summary>
        /// Continue raises _HomeButtonEvent too, so both buttons lead to the same host action.
        /// </summary>
        private void _continueButton_Click(object sender, RoutedEventArgs e)
        {
            if (_HomeButtonEvent != null)
            {
                this.Dispatcher.BeginInvoke(_HomeButtonEvent, null, null);
            }
        }

        /// <summary>
        /// The work starts on Loaded rather than in the constructor, so the page is already shown
        /// with its animation running. A new worker is started each time Loaded is raised. Because
        /// the worker is created on the UI thread, RunWorkerCompleted comes back on that thread,
        /// which lets the completion handler change controls directly.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += new DoWorkEventHandler(Director.Worker_RemoveRecoveryPartition);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RemoveRecoveryPartitionCompleted);
            worker.RunWorkerAsync();
        }

        void worker_RemoveRecoveryPartitionCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            this._LoadingAni.StopAnimation();
            this._HomeButton.IsEnabled = true;

            // The worker's result is true only when the partition was removed.
            bool removed = (e.Error == null) && (e.Result is bool) && (bool)e.Result;
            // A failed worker has e.Error set, and the check short-circuits before reading
            // e.Result, which would rethrow that error. An exception, a non-bool result and false
            // all show string 313, and only true shows 311.
            _Para01.Text = TranslationManager.GetString(removed ? 311 : 313);

            // Para02 (string 307) and Continue appear whatever the outcome, and the loading view
            // is hidden.
            _Para02.Visibility = Visibility.Visible;
            _continueButton.Visibility = Visibility.Visible;
            _LoadingView.Visibility = Visibility.Hidden;
            _LoadingAni.Visibility = Visibility.Hidden;
        }
    }
}
