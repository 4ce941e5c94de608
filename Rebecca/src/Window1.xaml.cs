/*
 * The main window. It shows one page at a time in _PageHost and moves between the pages through
 * the pages' public events: the menu, software reinstall, recovery media creation (warning, media
 * request, creation, created), recovery partition removal, and the restart into system recovery.
 * It also listens to the window messages the pages depend on: volume arrival and removal
 * (WM_DEVICECHANGE, handed to DiskManager, whose post event reaches the media pages) and power
 * source / battery changes (WM_POWERBROADCAST), which decide whether system recovery may start.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using BurnLibrary.Info;
using Rebecca.Managers;
using Rebecca.Managers.Language;
using Rebecca.Pages;
using Rebecca.Units;

namespace Rebecca
{
    public partial class Window1 : Window
    {
        /// <summary>
        /// The program's settings INI, shipped beside the exe; App makes the exe's folder the
        /// working folder, so the bare file name opens it.
        /// </summary>
        public const string CONFIG_FILE = "Rebecca.ini";

        private const int WM_DEVICECHANGE = 0x0219;
        private const int DBT_DEVICEARRIVAL = 0x8000;
        private const int DBT_DEVICEREMOVECOMPLETE = 0x8004;
        private const int WM_POWERBROADCAST = 0x0218;
        private const int PBT_POWERSETTINGCHANGE = 0x8013;
        private const int DEVICE_NOTIFY_WINDOW_HANDLE = 0;

        private static Guid GUID_ACDC_POWER_SOURCE = new Guid("5D3E9A59-E9D5-4B00-A6BD-FF34FF516548");
        private static Guid GUID_BATTERY_PERCENTAGE_REMAINING = new Guid("A7AD8041-B45A-4CAE-87A3-EECBB468A9E1");

        // Values of GUID_ACDC_POWER_SOURCE
        private const int PO_AC = 0;
        private const int PO_DC = 1;

        /// <summary>
        /// Battery charge (%) that lets system recovery start without AC power.
        /// </summary>
        private const int MIN_BATTERY_PERCENTAGE = 50;

        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr RegisterPowerSettingNotification(IntPtr hRecipient, ref Guid PowerSettingGuid, int Flags);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool UnregisterPowerSettingNotification(IntPtr Handle);

        private IntPtr _AcDcNotification = IntPtr.Zero;
        private IntPtr _BatteryNotification = IntPtr.Zero;

        // Kept current by the power broadcasts (Windows sends the present values on registration).
        private int _PowerSource = PO_AC;
        private int _BatteryPercentage = 100;

        /// <summary>
        /// True from the menu's system recovery click until the power allows it.
        /// </summary>
        private bool _SystemRecoveryPending = false;

        /// <summary>
        /// True while CreatingRecoveryMediaPage waits for the next disc (WaitForDiscEvent).
        /// </summary>
        private bool _WaitingForDisc = false;

        /// <summary>
        /// When the current recovery media creation started; a creation status written after it
        /// means this creation has completed.
        /// </summary>
        private DateTime _CreationStartTime = DateTime.MaxValue;

        private RecoveryMediaRequirement _MediaRequirement = null;

        public Window1()
        {
            InitializeComponent();
        }

        #region window messages
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            IntPtr hwnd = new WindowInteropHelper(this).Handle;
            HwndSource.FromHwnd(hwnd).AddHook(new HwndSourceHook(WndProc));

            _AcDcNotification = RegisterPowerSettingNotification(hwnd, ref GUID_ACDC_POWER_SOURCE, DEVICE_NOTIFY_WINDOW_HANDLE);
            _BatteryNotification = RegisterPowerSettingNotification(hwnd, ref GUID_BATTERY_PERCENTAGE_REMAINING, DEVICE_NOTIFY_WINDOW_HANDLE);
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            if (_AcDcNotification != IntPtr.Zero)
            {
                UnregisterPowerSettingNotification(_AcDcNotification);
            }
            if (_BatteryNotification != IntPtr.Zero)
            {
                UnregisterPowerSettingNotification(_BatteryNotification);
            }
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                case WM_DEVICECHANGE:
                    // Only volume broadcasts carry a drive letter mask.
                    int eventType = (int)wParam.ToInt64();
                    if ((eventType == DBT_DEVICEARRIVAL || eventType == DBT_DEVICEREMOVECOMPLETE) && DiskManager.GetDriveLetterMask(lParam) != 0)
                    {
                        if (eventType == DBT_DEVICEARRIVAL)
                        {
                            DiskManager.MediaArrival(lParam, new EventHandler(MediaChanged));
                        }
                        else
                        {
                            DiskManager.MediaRemoved(lParam, new EventHandler(MediaChanged));
                        }
                    }
                    break;

                case WM_POWERBROADCAST:
                    if ((int)wParam.ToInt64() == PBT_POWERSETTINGCHANGE)
                    {
                        PowerSettingChanged(lParam);
                    }
                    break;
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// DiskManager's post event: obj is [drive letter, DriveType, DISC_TYPE, IsArrival]. The
        /// media request page gets arrivals and removals; the creation page gets a blank disc of
        /// the set's type while it waits for the next one.
        /// </summary>
        private void MediaChanged(object obj, EventArgs e)
        {
            List<object> info = (List<object>)obj;
            bool isArrival = (bool)info[3];
            List<object> media = new List<object>() { info[0], info[1], info[2] };
            LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, string.Format("Media changed - {0}, {1}, {2}, arrival = {3}", info[0], info[1], info[2], isArrival));

            RequestMediaPage requestPage = _PageHost.Content as RequestMediaPage;
            if (requestPage != null)
            {
                if (isArrival)
                {
                    requestPage.MediaArriveEvent(media, null);
                }
                else
                {
                    requestPage.DeviceChanged();
                }
                return;
            }

            CreatingRecoveryMediaPage creatingPage = _PageHost.Content as CreatingRecoveryMediaPage;
            if (creatingPage != null && _WaitingForDisc && isArrival && (DriveType)info[1] == DriveType.CDRom && (DISC_TYPE)info[2] != DISC_TYPE.NONE)
            {
                // Handed on only when the page's own check finds a blank disc of the set's type in
                // this drive; otherwise the page keeps waiting.
                string driveLetter = ((string)info[0]).Substring(0, 1);
                BackgroundWorker worker = new BackgroundWorker();
                worker.DoWork += new DoWorkEventHandler(Director.Worker_DetectInsertedMedia);
                worker.RunWorkerCompleted += delegate (object s, RunWorkerCompletedEventArgs args)
                {
                    foreach (List<object> match in (List<object>)args.Result)
                    {
                        if ((string)match[0] == driveLetter && _WaitingForDisc && _PageHost.Content == creatingPage)
                        {
                            _WaitingForDisc = false;
                            creatingPage.MediaArriveEvent(match, null);
                        }
                    }
                };
                worker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// lParam points to a POWERBROADCAST_SETTING followed by the setting's DWORD value.
        /// </summary>
        private void PowerSettingChanged(IntPtr lParam)
        {
            POWERBROADCAST_SETTING setting = (POWERBROADCAST_SETTING)Marshal.PtrToStructure(lParam, typeof(POWERBROADCAST_SETTING));
            int value = Marshal.ReadInt32(lParam, Marshal.SizeOf(typeof(POWERBROADCAST_SETTING)));

            if (setting.PowerSetting == GUID_ACDC_POWER_SOURCE)
            {
                _PowerSource = value;
            }
            else if (setting.PowerSetting == GUID_BATTERY_PERCENTAGE_REMAINING)
            {
                _BatteryPercentage = value;
            }
            else
            {
                return;
            }

            LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, string.Format("Power - source = {0}, battery = {1}%", _PowerSource, _BatteryPercentage));

            if (_SystemRecoveryPending)
            {
                CheckPowerForSystemRecovery();
            }
        }
        #endregion

        #region pages
        private void ShowPage(object page)
        {
            LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, string.Format("Show {0}", page.GetType().Name));
            _WaitingForDisc = false;
            _PageHost.Content = page;
        }

        /// <summary>
        /// The start-up checks (recovery partition, saved media creation status) run behind the
        /// loading page; the menu follows.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            LoadingPage loadingPage = new LoadingPage();
            loadingPage.StopAction = new EventHandler(ShowMenu);
            ShowPage(loadingPage);

            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += delegate (object s, DoWorkEventArgs args)
            {
                LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, string.Format("Recovery partition exists = {0}", RecoveryPartitionManager.Exists));
                RecoveryMediaCreationStatusManager.ReadStatusFromMachine();
            };
            worker.RunWorkerCompleted += delegate (object s, RunWorkerCompletedEventArgs args)
            {
                if (args.Error != null)
                {
                    LogManager.LogException("Window1.Window_Loaded", args.Error);
                }
                loadingPage.Stop();
            };
            worker.RunWorkerAsync();
        }

        private void ShowMenu(object sender, EventArgs e)
        {
            _SystemRecoveryPending = false;

            MenuPage page = new MenuPage();
            page.SoftwareReinstallEvent = new EventHandler(ShowSoftwareReinstall);
            page.RecoveryDiscCreationEvent = new EventHandler(ShowUcrdPreWarning);
            page._RemoveRPEvent = new EventHandler(ShowRemoveRP);
            page._SystemRecoveryEvent = new EventHandler(StartSystemRecovery);
            ShowPage(page);
        }

        /// <summary>
        /// The loading page stays until the page has listed the installable software.
        /// </summary>
        private void ShowSoftwareReinstall(object sender, EventArgs e)
        {
            ShowPage(new LoadingPage());

            SoftwareReinstallPage page = new SoftwareReinstallPage();
            page.HomeButtonAction = new EventHandler(ShowMenu);
            page._CompleteProcessPendingItem = delegate (object s, EventArgs args) { ShowPage(page); };
            page.PostInstallComplete = delegate (object s, EventArgs args)
            {
                MessageBox.Show(this, (string)s, Title);
            };
        }

        #region recovery media
        private void ShowUcrdPreWarning(object sender, EventArgs e)
        {
            UcrdPreWarningPage page = new UcrdPreWarningPage();
            page._postContinue = new EventHandler(ShowRequestMedia);
            page._HomeButtonEvent = new EventHandler(ShowMenu);
            ShowPage(page);
        }

        private void ShowRequestMedia(object sender, EventArgs e)
        {
            RequestMediaPage page = new RequestMediaPage();
            page._HomeButtonEvent = new EventHandler(ShowMenu);
            page._ContinueWithInsertedMediaEvent = new EventHandler(ShowCreatingRecoveryMedia);
            page._CancelInsertedMediaEvent = delegate (object s, EventArgs args)
            {
                LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, "Inserted media declined - waiting for media");
            };
            ShowPage(page);
        }

        /// <summary>
        /// sender is RequestMediaPage's [drive letter, RecoveryMediaRequirement].
        /// </summary>
        private void ShowCreatingRecoveryMedia(object sender, EventArgs e)
        {
            List<object> arg = (List<object>)sender;
            string driveLetter = (string)arg[0];
            _MediaRequirement = (RecoveryMediaRequirement)arg[1];
            _CreationStartTime = DateTime.Now;

            CreatingRecoveryMediaPage page = new CreatingRecoveryMediaPage(driveLetter, _MediaRequirement, 1);
            page.HomeButtonEvent = new EventHandler(CreatingRecoveryMediaLeft);
            page.CancelButtonEvent = new EventHandler(ShowMenu);
            page.WaitForDiscEvent = delegate (object s, EventArgs args) { _WaitingForDisc = true; };
            ShowPage(page);
        }

        /// <summary>
        /// Home from the creation page: when this creation wrote a complete status, the created
        /// page follows, otherwise the menu.
        /// </summary>
        private void CreatingRecoveryMediaLeft(object sender, EventArgs e)
        {
            RecoveryMediaCreationStatus status = RecoveryMediaCreationStatusManager.GetStatus();
            if (status == null || status._lastCreateTime < _CreationStartTime || status._lastCompletePiece != status._totalMediaCount)
            {
                ShowMenu(null, null);
                return;
            }

            int reasonId = (_MediaRequirement.MediaType == RecoveryMediaRequirement.MEDIA_TYPE.USB_FLASH_DRIVE)
                ? (Int32)E_LID.ID_WARNING_FOR_SKIN_REMOVABLE_FLASH_DRIVE
                : (Int32)E_LID.ID_WARNING_FOR_SKIN_REMOVABLE_CD;

            RecoveryMediaCreatedPage page = new RecoveryMediaCreatedPage(TranslationManager.GetString(reasonId));
            page._OKButtonEvent = new EventHandler(ShowMenu);
            page._HomeButtonEvent = new EventHandler(ShowMenu);
            ShowPage(page);
        }
        #endregion

        #region recovery partition removal
        private void ShowRemoveRP(object sender, EventArgs e)
        {
            RemoveRPPage page = new RemoveRPPage(MachineManager.HasRecoveryMediaCreated == MachineManager.RECOVERY_MEDIA_CREATION_STATUS.COMPLETE);
            page._HomeButtonEvent = new EventHandler(ShowMenu);
            page._CreateRecoveryMediaEvent = new EventHandler(ShowUcrdPreWarning);
            page._ContinueEvent = delegate (object s, EventArgs args)
            {
                RemovingRPPage removingPage = new RemovingRPPage();
                removingPage._HomeButtonEvent = new EventHandler(ShowMenu);
                ShowPage(removingPage);
            };
            ShowPage(page);
        }
        #endregion

        #region system recovery
        private void StartSystemRecovery(object sender, EventArgs e)
        {
            _SystemRecoveryPending = true;
            CheckPowerForSystemRecovery();
        }

        /// <summary>
        /// System recovery needs AC power or MIN_BATTERY_PERCENTAGE of battery. Until then the power
        /// caution page is shown (battery low on battery power, AC required on any other source,
        /// e.g. a UPS), and the power broadcasts call this again.
        /// </summary>
        private void CheckPowerForSystemRecovery()
        {
            if (_PowerSource == PO_AC || (_PowerSource == PO_DC && _BatteryPercentage >= MIN_BATTERY_PERCENTAGE))
            {
                _SystemRecoveryPending = false;
                CheckUpgradeForSystemRecovery();
                return;
            }

            PowerCautionPage page = _PageHost.Content as PowerCautionPage;
            if (page == null)
            {
                page = new PowerCautionPage();
                ShowPage(page);
            }
            page.SetCautionMode(_PowerSource == PO_DC ? PowerCautionPage.CAUTION_MODE.BATTERY_ONLY : PowerCautionPage.CAUTION_MODE.AC_ONLY, _BatteryPercentage);
        }

        /// <summary>
        /// Asks (behind the loading page) whether Windows was upgraded since the factory image; if
        /// so the upgrade warning page asks first, otherwise the restart follows.
        /// </summary>
        private void CheckUpgradeForSystemRecovery()
        {
            ShowPage(new LoadingPage());

            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += delegate (object s, DoWorkEventArgs args) { args.Result = Director.IsSystemUpgraded(); };
            worker.RunWorkerCompleted += delegate (object s, RunWorkerCompletedEventArgs args)
            {
                if (args.Error == null && (bool)args.Result)
                {
                    UpgradeWarningPage page = new UpgradeWarningPage();
                    page._OkButtonEvent = new EventHandler(RestartIntoRecovery);
                    page._CancelButtonEvent = new EventHandler(ShowMenu);
                    ShowPage(page);
                }
                else
                {
                    RestartIntoRecovery(null, null);
                }
            };
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// The next boot goes into recovery, then Windows restarts. If that cannot be set the menu
        /// comes back.
        /// </summary>
        private void RestartIntoRecovery(object sender, EventArgs e)
        {
            if (!Director.SetNextBootIntoRecovery())
            {
                ShowMenu(null, null);
                return;
            }

            Director.RestartSystem();
        }
        #endregion
        #endregion
    }
}
