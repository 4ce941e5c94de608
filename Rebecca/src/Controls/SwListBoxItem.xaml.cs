/*
 * Shows one software entry as a checkable row that moves through UNSELECTED, PENDING and
 * INSTALLED. Checking or unchecking queues CheckHandler on the dispatcher with the entry's SwType
 * and the new flag, so a coordinator can track the selection and call Freeze or Unfreeze on rows.
 * Install runs Director.Worker_InstallSoftware on a BackgroundWorker for a PENDING row. The
 * completion handler turns the exit code into a complete or warning icon, locks the row as
 * INSTALLED and passes the code to completeAction.
 */
using System.Windows;
using System.Windows.Controls;
using Rebecca.Units;
using Rebecca.Managers;
using System;
using System.Windows.Input;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Media;

namespace Rebecca.Controls
{
    /// <summary>
    /// SwListBoxItem Control
    /// </summary>
    public partial class SwListBoxItem : UserControl
    {
        #region Enum
        /// <summary>
        /// A row starts UNSELECTED, a check makes it PENDING and an uncheck returns it; INSTALLED
        /// is set after any install attempt and stops both check handlers and Unfreeze from
        /// changing it.
        /// </summary>
        public enum Status
        {
            UNSELECTED = 0,
            PENDING = 1,
            INSTALLED = 2
        }

        #endregion
        #region delegates
        public delegate void InstallDelegate();
        #endregion
        /// <summary>
        /// Entry handed to the install worker, whose SwType also goes to CheckHandler; it must be
        /// set before the box is toggled or Install is called.
        /// </summary>
        public SoftwareEntry _source;
        public EventHandler CheckHandler = null;
        /// <summary>
        /// Optional; when set it is queued with the install exit code, or -1 if the worker threw.
        /// </summary>
        public EventHandler completeAction;
        public Status eStatus;

        public SwListBoxItem()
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
                _description.FontFamily = ff;
                _ver.FontFamily = ff;
                _title.FontWeight = FontWeights.Normal;
                _description.FontWeight = FontWeights.Normal;
                _ver.FontWeight = FontWeights.Normal;
            }

            // initialize status
            this.eStatus = Status.UNSELECTED;
            this._loadingAni.Visibility = Visibility.Hidden;
            this._completeIcon.Visibility = Visibility.Hidden;
            this._warningIcon.Visibility = Visibility.Hidden;
            // Collapsed rather than hidden, so the description takes no layout space until shown.
            this._description.Visibility = Visibility.Collapsed;
        }

        #region Handlers
        private void _checkBox_Checked(object sender, RoutedEventArgs e)
        {
            if (this.eStatus == Status.INSTALLED)
            {
                return;
            }

            // change status
            this.eStatus = Status.PENDING;

            // incoperate with director
            List<object> checkArgs = new List<object>();
            checkArgs.Add(_source.SwType);
            checkArgs.Add(true);
            // CheckHandler must be assigned by this point, because unlike completeAction it is not
            // null-checked before being queued.
            this.Dispatcher.BeginInvoke(this.CheckHandler, checkArgs, null);
        }

        private void _checkBox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (this.eStatus == Status.INSTALLED)
            {
                return;
            }

            // change status
            this.eStatus = Status.UNSELECTED;

            // incoperate with director
            List<object> checkArgs = new List<object>();
            checkArgs.Add(_source.SwType);
            checkArgs.Add(false);
            this.Dispatcher.BeginInvoke(this.CheckHandler, checkArgs, null);
        }
        #endregion

        #region Functions as delegates
        public void Freeze()
        {
            this._checkBox.IsEnabled = false;
            // Only unchecked boxes vanish; checked ones stay visible but disabled so the selection
            // still shows.
            if (this._checkBox.IsChecked == false)
            {
                this._checkBox.Visibility = Visibility.Hidden;
            }
        }

        public void Unfreeze()
        {
            // PENDING and INSTALLED rows stay frozen, so a selected or finished row cannot be
            // edited again.
            if (this.eStatus != Status.UNSELECTED)
            {
                return;
            }
            this._checkBox.IsEnabled = true;
            this._checkBox.Visibility = Visibility.Visible;
        }

        public void Install()
        {
            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, "Install Started");
            // Any other status does nothing, so Install on an unchecked or finished row has no
            // effect.
            if (this.eStatus == Status.PENDING)
            {
                // Change User Interface
                this._checkBox.Visibility = Visibility.Hidden;
                this._loadingAni.Visibility = Visibility.Visible;
                this._loadingAni.StartAnimation();
                // Forces a layout pass so the animation is in place before the worker starts.
                this.UpdateLayout();

                // install software
                System.ComponentModel.BackgroundWorker workerInstall = new System.ComponentModel.BackgroundWorker();
                workerInstall.DoWork += new System.ComponentModel.DoWorkEventHandler(Director.Worker_InstallSoftware);
                workerInstall.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(worker_InstallCompleted);
                // The entry arrives as e.Argument in the worker, whose Result must be a boxed int
                // for the cast in worker_InstallCompleted.
                workerInstall.RunWorkerAsync(this._source);
            }
        }

        private void worker_InstallCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A worker that threw has no result: the item shows the warning icon.
            int exitCode = (e.Error == null) ? (int)e.Result : -1;
            this._loadingAni.StopAnimation();
            this._loadingAni.Visibility = Visibility.Hidden;
            // For example exit code 0 or 3010 shows the complete icon, while 5 or -1 shows the
            // warning icon.
            switch (exitCode)
            {
                case 0:
                {
                    this._completeIcon.Visibility = Visibility.Visible;
                    break;
                }
                case 3010:
                {
                    LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, "Treat 3010 as normal");
                    this._completeIcon.Visibility = Visibility.Visible;
                    break;
                }
                default:
                {
                    this._warningIcon.Visibility = Visibility.Visible;
                    break;
                }
            }
            // Set whatever the outcome, so a failed row is also locked against further checks.
            this.eStatus = Status.INSTALLED;
            if (this.completeAction != null)
            {
                this.Dispatcher.BeginInvoke(this.completeAction, exitCode, null);
            }
        }

        #endregion

        private void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (this._checkBox.IsEnabled == false)
            {
                return;
            }

            // Toggles the box, which fires the Checked or Unchecked handler; an indeterminate null
            // state is left as it is.
            this._checkBox.IsChecked = this._checkBox.IsChecked == null ? null : !this._checkBox.IsChecked;
        }
    }
}
