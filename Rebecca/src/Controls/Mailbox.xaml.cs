/*
 * Forwards left-button clicks to the _MouseUpEvent delegate and plays the MouseEnter and
 * MouseLeave storyboards on hover, with _IsEnabled switching both off.
 */
namespace Rebecca.Controls
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media.Animation;

    public partial class Mailbox : UserControl
    {
        public EventHandler _MouseUpEvent;

        public bool _IsEnabled = true;

        public Mailbox()
        {
            InitializeComponent();
        }

        private void UserControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (this._IsEnabled == false)
            {
                return;
            }

            if (this._MouseUpEvent != null)
            {
				// Queued on the dispatcher, so the handler runs after this mouse event has
				// finished, with null sender and args.
				this.Dispatcher.BeginInvoke(this._MouseUpEvent, new object[] { null, null });
            }
        }

        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this._IsEnabled == false)
            {
                return;
            }

            this.Cursor = Cursors.Hand;

            Storyboard storyboard = this.Resources["MouseEnter"] as Storyboard;
            storyboard.Begin();
        }

        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            // Reset before the _IsEnabled check so a hand cursor set while enabled does not remain
            // if the control is disabled while the pointer is over it.
            this.Cursor = Cursors.Arrow;

            if (this._IsEnabled == false)
            {
                return;
            }

            Storyboard storyboard = this.Resources["MouseLeave"] as Storyboard;
            storyboard.Begin();
        }
    }
}
