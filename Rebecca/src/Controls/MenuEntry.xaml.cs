/*
 * One clickable item of the menu: a title over a description. Whether it is enabled, and whether it
 * is shown at all, is asked of the DoWorkEventHandlers set in IsEnabledHandler and IsShowingHandler
 * each time the entry is loaded: each runs on a BackgroundWorker and leaves a bool in e.Result. The
 * entry stays disabled until its answer arrives; without a handler it is enabled and shown. A click
 * raises the routed Click event.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Rebecca.Controls
{
    public partial class MenuEntry : UserControl
    {
        /// <summary>
        /// Asked on a BackgroundWorker whether the entry is enabled (bool e.Result).
        /// </summary>
        public DoWorkEventHandler IsEnabledHandler = null;
        /// <summary>
        /// Asked on a BackgroundWorker whether the entry is shown (bool e.Result).
        /// </summary>
        public DoWorkEventHandler IsShowingHandler = null;

        public static readonly RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent(
            "Click", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MenuEntry));

        /// <summary>
        /// Raised when the user clicks the entry.
        /// </summary>
        public event RoutedEventHandler Click
        {
            add { AddHandler(ClickEvent, value); }
            remove { RemoveHandler(ClickEvent, value); }
        }

        public MenuEntry()
        {
            InitializeComponent();

            string lang = TranslationManager.Lang;
            if (lang == "zh-hk" || lang == "zh-tw" || lang == "zh-tz")
            {
                FontFamily ff = new FontFamily("Microsoft JhengHei");
                _Title.FontFamily = ff;
                _Description.FontFamily = ff;
                _Title.FontWeight = FontWeights.Normal;
            }
        }

        public string Title
        {
            get { return _Title.Text; }
            set { _Title.Text = value; }
        }

        public string Description
        {
            get { return _Description.Text; }
            set { _Description.Text = value; }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (IsShowingHandler != null)
            {
                BackgroundWorker showWorker = new BackgroundWorker();
                showWorker.DoWork += IsShowingHandler;
                showWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(IsShowing_Completed);
                showWorker.RunWorkerAsync();
            }

            if (IsEnabledHandler != null)
            {
                _Button.IsEnabled = false;

                BackgroundWorker enableWorker = new BackgroundWorker();
                enableWorker.DoWork += IsEnabledHandler;
                enableWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(IsEnabled_Completed);
                enableWorker.RunWorkerAsync();
            }
        }

        private void IsShowing_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            bool isShowing = ResultOf(e);
            Visibility = isShowing ? Visibility.Visible : Visibility.Collapsed;
            LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, string.Format("MenuEntry \"{0}\" - showing = {1}", Title, isShowing));
        }

        private void IsEnabled_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            bool isEnabled = ResultOf(e);
            _Button.IsEnabled = isEnabled;
            LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, string.Format("MenuEntry \"{0}\" - enabled = {1}", Title, isEnabled));
        }

        /// <summary>
        /// The handler's bool answer; a failed handler counts as false.
        /// </summary>
        private static bool ResultOf(RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                LogManager.LogException("MenuEntry.ResultOf", e.Error);
                return false;
            }
            return (e.Result is bool) && (bool)e.Result;
        }

        private void _Button_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            RaiseEvent(new RoutedEventArgs(ClickEvent, this));
        }
    }
}
