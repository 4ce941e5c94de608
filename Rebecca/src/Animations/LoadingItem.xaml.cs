/*
 * Runs a looping "Repeating" storyboard until asked to stop, then plays a "Stopping" storyboard
 * once and reports the end. StartAnimation begins the loop. Each time Repeating completes,
 * _WantToStop decides whether Repeating restarts or Stopping takes over. When Stopping completes,
 * _IsRunning is cleared and _RepeatingAniStopEvent is posted. The (object, EventArgs) overloads
 * match the EventHandler signature, so they can be attached directly to events.
 */
namespace Rebecca.Animations
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Ink;
    using System.Windows.Media.Animation;

    public partial class LoadingItem : UserControl
    {
        /// <summary>
        /// Makes a second StartAnimation call do nothing while the loop or the stopping storyboard
        /// is still playing; only the completion of Stopping sets it back to false.
        /// </summary>
        public bool _IsRunning = false;
        /// <summary>
        /// Read at the end of each Repeating cycle, so StopAnimation takes effect only after the
        /// current cycle finishes; nothing shown sets it back to false, so a later start plays one
        /// cycle and then goes straight to Stopping.
        /// </summary>
        public bool _WantToStop = false;
        private Storyboard _RepeatingStoryboard;
        private Storyboard _StoppingStoryboard;
        public EventHandler _RepeatingAniStopEvent;

        public LoadingItem()
        {
            try
            {
                InitializeComponent();

                // If either resource key is missing, the as-cast gives null and the subscription
                // throws; that is caught and logged, and the control is left without working
                // animations.
                this._RepeatingStoryboard = this.Resources["Repeating"] as Storyboard;
                this._RepeatingStoryboard.Completed += new EventHandler(RepeatingStoryboard_Completed);

                this._StoppingStoryboard = this.Resources["Stopping"] as Storyboard;
                this._StoppingStoryboard.Completed += new EventHandler(StoppingStoryboardCompleted);
            }
            catch (Exception ex)
            {
                string functionName = string.Format("LoadingItem.LoadingItem");
                LogManager.LogException(functionName, ex);
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }
        public void StartAnimation(object obj, EventArgs args)
        {
            StartAnimation();
        }

        public void UpdateOpacity(object obj, EventArgs args)
        {
            // obj must be a boxed double; any other value makes the unboxing cast throw
            // InvalidCastException, which is not caught here.
            double val = (double)obj;
            this.Opacity = val;
            this.UpdateLayout();
        }

        public void StartAnimation()
        {
            try
            {
                if (this._IsRunning)
                {
                    return;
                }

                this._IsRunning = true;
                this._RepeatingStoryboard.Begin();
            }
            catch (Exception ex)
            {
                string functionName = string.Format("LoadingItem.StartAnimation");
                LogManager.LogException(functionName, ex);
            }
        }
        private void RepeatingStoryboard_Completed(object sender, EventArgs e)
        {
            try
            {
                //if never stop, play again forever
                if (this._WantToStop)
                {
                    this._StoppingStoryboard.Begin();
                }
                else
                {
                    this._RepeatingStoryboard.Begin();
                }
            }
            catch (Exception ex)
            {
                string functionName = string.Format("LoadingItem.RepeatingStoryboard_Completed");
                LogManager.LogException(functionName, ex);
            }
        }

        public void StopAnimation(object obj, EventArgs args)
        {
            StopAnimation();
        }

        public void StopAnimation()
        {
            this._WantToStop = true;
        }
        private void StoppingStoryboardCompleted(object obj, EventArgs e)
        {
            this._StoppingStoryboard.Stop();
            this._IsRunning = false;

            if (this._RepeatingAniStopEvent != null)
            {
                // Posted through the dispatcher rather than called directly, so subscribers run
                // after this completion handler returns, with null sender and args.
                this.Dispatcher.BeginInvoke(this._RepeatingAniStopEvent, new object[] { null, null });
            }
        }
    }
}
