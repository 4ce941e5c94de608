/*
 * Shows a loading screen with a settable title and a progress storyboard that starts when the
 * control loads. Stop halts the storyboard and posts StopAction through the dispatcher, but only
 * when a handler is attached.
 */
namespace Rebecca.Pages
{
    using Rebecca.Animations;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Animation;

    public partial class LoadingPage : UserControl
    {
        private System.Windows.Media.Animation.Storyboard _loadingAni;
        public EventHandler StopAction;

        public LoadingPage()
        {
            // DEBUG lines carry no prefix and LogMsg does not filter by level, so these markers
            // are written whenever logging works.
            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format("--- start ---"));

            InitializeComponent();

            #region TaiWan
            string Lang = TranslationManager.Lang;
            // For these three language codes the title switches to the Microsoft JhengHei font at
            // normal weight; other languages keep the font set in XAML.
            if (Lang == "zh-hk" || Lang == "zh-tw" || Lang == "zh-tz")
            {
                FontFamily family = new FontFamily("Microsoft JhengHei");
                this._title.FontFamily = family;
                this._title.FontWeight = FontWeights.Normal;
            }
            #endregion

            this._loadingAni = this.Resources["inProgressIconAnimation"] as Storyboard;

            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format("--- end ---"));
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            this._loadingAni.Begin();
        }
        private void worker_StopAniCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
        }

        public string Title
        {
            get
            {
                return this._title.Text;
            }

            set
            {
                this._title.Text = value;
            }
        }
        public void Stop()
        {
            // With no StopAction attached, the animation is left running and nothing is posted.
            if (this.StopAction != null)
            {
                this._loadingAni.Stop();

                this.Dispatcher.BeginInvoke(this.StopAction, new object[] { null, null });
            }
        }
    }
}
