/*
 * Builds a menu page of grouped entries and decides at construction time which entries appear,
 * using file-system flags, a value read from the INI config and Director checks. Each entry gets a
 * Director delegate as its IsEnabledHandler (two help entries also get an IsShowingHandler) and a
 * click handler. Some clicks start a new BackgroundWorker that runs a Director routine off the UI
 * thread. Others raise one of the public EventHandler fields through the Dispatcher, so the owner
 * must assign those fields, or the click does nothing.
 */
using Rebecca;
using Rebecca.Controls;
using Rebecca.Managers;
using Rebecca.Pages;
using Rebecca.Properties;
using System;
using System.ComponentModel;
using System.Management;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.IO;

namespace Rebecca.Pages
{
    public partial class MenuPage : UserControl
    {
        private const string strOSRecoveryMediaCreateCommand = @"C:\Windows\System32\RecoveryDrive.exe";
        /// <summary>
        /// Raised with null sender and null args by RunSoftwareReinstall; the page never subscribes
        /// to it itself, so the owner supplies the handler.
        /// </summary>
        public EventHandler SoftwareReinstallEvent;
        public EventHandler RecoveryDiscCreationEvent;
        public EventHandler _RemoveRPEvent;
        public EventHandler _SystemRecoveryEvent;

        /// <summary>
        /// The default path is only a starting value, because the constructor always overwrites it
        /// with a path built from the config file.
        /// </summary>
        public string flagWimBoot = @"C:\System.sav\Flags\WIMBoot.flg";

        static void ThreadProc()
        {
            // The translated text is prefixed with a space so that a leading "00" placeholder is
            // also matched and removed by the " 00" replacement below.
            var message = new StringBuilder();
            message.AppendFormat(" {0}", TranslationManager.GetString(623));
            message.Replace(" 00", "");
            System.Windows.MessageBox.Show(message.ToString());
        }


        public MenuPage()
        {
            this.InitializeComponent();

            // Window1.CONFIG_FILE must be readable here, because the WIMBOOT flag path below comes
            // from its FLAGS section.
            INIParser ini_config = new INIParser(Window1.CONFIG_FILE);

            // The flag path is made relative to the system drive; for example, a system directory
            // of C:\Windows\System32 gives the root C:\, and the INI value is appended to that.
            flagWimBoot = Path.GetPathRoot(System.Environment.SystemDirectory) + ini_config.Read("FLAGS", "WIMBOOT");

            MenuGroup group_restore;


            // ================
            #region group_restore

            group_restore = new MenuGroup(TranslationManager.GetString(412), Rebecca.Properties.Resources.icon_help);
            // The restore group is attached to the first column before its entries are added, so
            // entries appear in the group in the order they are added below.
            _Group1.Children.Add(group_restore);

            MenuEntry menu_item_software_reinstall;
            // Software reinstall is offered only when C:\SWSetup exists and the NOSWSETUP flag
            // file is absent; otherwise the entry is never created, and the group starts with the
            // refresh entry.
            if (Directory.Exists("C:\\SWSetup") && !File.Exists("C:\\System.sav\\flags\\NOSWSETUP.flg"))
            {
                menu_item_software_reinstall = new MenuEntry();
                menu_item_software_reinstall.Title = TranslationManager.GetString(28);
                menu_item_software_reinstall.Description = TranslationManager.GetString(28);
                menu_item_software_reinstall.IsEnabledHandler = new DoWorkEventHandler(Director.Worker_IsSoftwareReinstallEnabled);
                menu_item_software_reinstall.Click += new RoutedEventHandler(this.RunSoftwareReinstall);
                group_restore.AddMenuEntry(menu_item_software_reinstall);
            }

            MenuEntry menu_item_microsoft_refresh = new MenuEntry();
            menu_item_microsoft_refresh.Title = TranslationManager.GetString(59);
            menu_item_microsoft_refresh.Description = TranslationManager.GetString(1600);
            menu_item_microsoft_refresh.IsEnabledHandler = new DoWorkEventHandler(Director.Worker_IsMSSystemRefreshEnabled);
            menu_item_microsoft_refresh.Click += new RoutedEventHandler(this.RunMSSystemRefresh);
            group_restore.AddMenuEntry(menu_item_microsoft_refresh);

            MenuEntry menu_item_system_reset = new MenuEntry();
            menu_item_system_reset.Title = TranslationManager.GetString(7);
            menu_item_system_reset.Description = TranslationManager.GetString(58);
            // The description template contains a "00" placeholder, which is filled with the
            // entry's own title string; every occurrence of "00" is replaced.
            menu_item_system_reset.Description = menu_item_system_reset.Description.Replace("00", TranslationManager.GetString(7)); 
            menu_item_system_reset.IsEnabledHandler = new DoWorkEventHandler(Director.Worker_IsSystemRecoveryEnabled);
            menu_item_system_reset.Click += new RoutedEventHandler(this.RunSystemRecovery);
            group_restore.AddMenuEntry(menu_item_system_reset);
            #endregion
            // ================
            #region group_settings
            MenuGroup group_settings = new MenuGroup(TranslationManager.GetString(45), Rebecca.Properties.Resources.icon_settings);

            MenuEntry menu_item_recovery_disc_creation = new MenuEntry();
            menu_item_recovery_disc_creation.Title = TranslationManager.GetString(48);
            menu_item_recovery_disc_creation.Description = TranslationManager.GetString(49);
            // The recovery media entry is always added, but its enablement check and click action
            // depend on the image type: no-RP or WIMBoot images use the MSPBR path, and all others
            // raise RecoveryDiscCreationEvent.
            if (Director.Worker_IsNoRpImage() || Director.Worker_IsWimBootImage())
            {
                menu_item_recovery_disc_creation.IsEnabledHandler = new DoWorkEventHandler(Director.Worker_IsMSPBREnabled);
                menu_item_recovery_disc_creation.Click += new RoutedEventHandler(this.RunMSPBR);
                group_settings.AddMenuEntry(menu_item_recovery_disc_creation);
            }
            else
            {
                menu_item_recovery_disc_creation.IsEnabledHandler = new DoWorkEventHandler(Director.Worker_IsCreateRecoveryMediaEnabled);
                menu_item_recovery_disc_creation.Click += new RoutedEventHandler(this.RunRecoveryDiscCreation);
                group_settings.AddMenuEntry(menu_item_recovery_disc_creation);
            }


            // The system restore entry is left out entirely when Director.Worker_DisableMSR
            // reports true, so the settings group then holds two entries.
            if (!Director.Worker_DisableMSR())
            {
                MenuEntry menu_item_microsoft_restore = new MenuEntry();
                menu_item_microsoft_restore.Title = TranslationManager.GetString(5);
                menu_item_microsoft_restore.Description = TranslationManager.GetString(53);
                menu_item_microsoft_restore.IsEnabledHandler = new DoWorkEventHandler(Director.Worker_IsMSSystemRestoreEnabled);
                menu_item_microsoft_restore.Click += new RoutedEventHandler(this.RunMSSystemRestore);
                group_settings.AddMenuEntry(menu_item_microsoft_restore);
            }


            MenuEntry menu_item_microsoft_file_history = new MenuEntry();
            menu_item_microsoft_file_history.Title = TranslationManager.GetString(54);
            menu_item_microsoft_file_history.Description = TranslationManager.GetString(34);
            menu_item_microsoft_file_history.IsEnabledHandler = new DoWorkEventHandler(Director.Worker_IsMSFileHistoryEnabled);
            menu_item_microsoft_file_history.Click += new RoutedEventHandler(this.RunMSFileHistory);
            group_settings.AddMenuEntry(menu_item_microsoft_file_history);


            // Unlike the restore group, the settings group is attached only after all its entries
            // are built.
            _Group2.Children.Add(group_settings);
            #endregion
            // ================
            #region group_maintenance
            MenuGroup group_maintenance = new MenuGroup(TranslationManager.GetString(47), Rebecca.Properties.Resources.icon_precautions);
            _Group3.Children.Add(group_maintenance);

            MenuEntry menu_item_microsoft_computer_checkup = new MenuEntry();
            menu_item_microsoft_computer_checkup.Title = TranslationManager.GetString(50);
            menu_item_microsoft_computer_checkup.Description = TranslationManager.GetString(22);
            menu_item_microsoft_computer_checkup.IsEnabledHandler = new DoWorkEventHandler(Director.Worker_IsComputerCheckupEnabled);
            menu_item_microsoft_computer_checkup.Click += new RoutedEventHandler(this.RunComputerCheckup);
            group_maintenance.AddMenuEntry(menu_item_microsoft_computer_checkup);

            // This condition is the complement of the image test used for the recovery media
            // entry, with one addition: partition removal is offered only on images that take the
            // RecoveryDiscCreation path and that also report an existing recovery partition.
            if (!Director.Worker_IsWimBootImage() && !Director.Worker_IsNoRpImage() && RecoveryPartitionManager.Exists)
            {
                MenuEntry menu_item_remove_recovery_partition = new MenuEntry();
                menu_item_remove_recovery_partition.Title = TranslationManager.GetString(52);
                menu_item_remove_recovery_partition.Description = TranslationManager.GetString(18);
                menu_item_remove_recovery_partition.IsEnabledHandler = new DoWorkEventHandler(Director.Worker_IsRemoveRPEnabled);
                menu_item_remove_recovery_partition.Click += new RoutedEventHandler(this.RunRemoveRecoveryPartition);
                group_maintenance.AddMenuEntry(menu_item_remove_recovery_partition);
            }

            // The help group shares the maintenance icon and is placed in the same third column,
            // below the maintenance group, because it is added to _Group3 afterwards.
            MenuGroup group_help = new MenuGroup(TranslationManager.GetString(46), Rebecca.Properties.Resources.icon_precautions);
            MenuEntry menu_item_hp_assistance = new MenuEntry();
            menu_item_hp_assistance.Title = TranslationManager.GetString(23);
            menu_item_hp_assistance.Description = TranslationManager.GetString(24);
            menu_item_hp_assistance.IsEnabledHandler = new DoWorkEventHandler(Director.Worker_IsGetAssistanceEnabled);
            // Besides enablement, this entry and the contact entry carry a visibility check, so
            // they can be hidden, not just disabled.
            menu_item_hp_assistance.IsShowingHandler = new DoWorkEventHandler(Director.Worker_IsGetAssistanceShowing);
            menu_item_hp_assistance.Click += new RoutedEventHandler(this.RunGetAssistance);
            group_help.AddMenuEntry(menu_item_hp_assistance);

            MenuEntry menu_item_contact_hp = new MenuEntry();
            menu_item_contact_hp.Title = TranslationManager.GetString(51);
            menu_item_contact_hp.Description = TranslationManager.GetString(26); 
            menu_item_contact_hp.IsEnabledHandler = new DoWorkEventHandler(Director.Worker_IsContactInfoEnabled);
            menu_item_contact_hp.IsShowingHandler = new DoWorkEventHandler(Director.Worker_IsContactInfoShowing);
            menu_item_contact_hp.Click += new RoutedEventHandler(this.OpenContactHPWebsite);
            group_help.AddMenuEntry(menu_item_contact_hp);

            _Group3.Children.Add(group_help);
            #endregion
            // ================
        }


        private void OpenContactHPWebsite(object sender, RoutedEventArgs e)
        {
            // A new worker is created per click with no completion handler. Any exception thrown
            // in the Director routine is captured by the BackgroundWorker and not reported here.
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += Director.Worker_OpenContactHPWebsite;
            worker.RunWorkerAsync();
        }


        public void RunSoftwareReinstall(object sender, EventArgs e)
        {
            // With no subscriber the click is ignored; passing a null delegate to BeginInvoke
            // would throw.
            if (this.SoftwareReinstallEvent == null)
            {
                return;
            }
            // BeginInvoke queues the handler on the UI thread and returns at once; the two-element
            // array supplies a null sender and null EventArgs to the EventHandler.
            this.Dispatcher.BeginInvoke(this.SoftwareReinstallEvent, new object[2]);
        }

        public void RunSystemRecovery(object sender, EventArgs e)
        {
            if (this._SystemRecoveryEvent == null)
            {
                return;
            }
            // The handler runs after the current click handler completes, because it is queued
            // rather than invoked directly.
            this.Dispatcher.BeginInvoke(this._SystemRecoveryEvent, new object[2]);
        }

        public void RunMSSystemRefresh(object sender, EventArgs e)
        {
            // Each click starts its own worker, so repeated clicks start separate runs of the
            // Director routine on thread-pool threads.
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += Director.Worker_RunMSSystemRefresh;
            worker.RunWorkerAsync();
        }

        public void RunMSSystemRestore(object sender, EventArgs e)
        {
            // The same fire-and-forget pattern is used here: the result of the Director routine is
            // not observed by the page.
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += Director.Worker_RunMSSystemRestore;
            worker.RunWorkerAsync();
        }

        public void RunMSPBR(object sender, EventArgs e)
        {
            BackgroundWorker worker = new BackgroundWorker();
            // Only reached on no-RP or WIMBoot images, since the constructor wires RunMSPBR to the
            // recovery media entry only in that case.
            worker.DoWork += Director.Worker_RunMSPBR;
            worker.RunWorkerAsync();
        }

        public void RunMSFileHistory(object sender, EventArgs e)
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += Director.Worker_RunMSFileHistory;
            worker.RunWorkerAsync();
            return;
        }

        public void RunMSBackupAndRestore(object sender, EventArgs e)
        {
            // This routine is started the same way as the other Director workers: a new
            // BackgroundWorker per call, with no completion handler.
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += Director.Worker_RunMSBackupAndRestore;
            worker.RunWorkerAsync();
            return;
        }

        public void RunComputerCheckup(object sender, EventArgs e)
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += Director.Worker_RunComputerCheckup;
            worker.RunWorkerAsync();
            return;
        }

        public void RunGetAssistance(object obj, EventArgs args)
        {
            BackgroundWorker worker = new BackgroundWorker();
            // Runs the Director assistance routine on a worker thread, so the UI stays responsive
            // while it executes.
            worker.DoWork += Director.Worker_RunHPGetAssistance;
            worker.RunWorkerAsync();
            return;
        }

        #region easyrp
        public void RunRecoveryDiscCreation(object sender, EventArgs e)
        {
            // Entry and exit are logged at NORMAL level, so the log shows whether the event was
            // actually dispatched or skipped because no handler was attached.
            string log = string.Format("--- enter ---");
            LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, log);

            if(RecoveryDiscCreationEvent == null)
            {
                log = string.Format("this.RecoveryDiscCreationEvent == null - return");
                LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, log);
                return;
            }
            // The "end" message below is logged before the queued handler runs, because
            // BeginInvoke does not wait for it.
            this.Dispatcher.BeginInvoke(this.RecoveryDiscCreationEvent, new object[2]);

            log = string.Format("RunRecoveryDiscCreation - end");
            LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, log);
        }
        #endregion

        public void RunRemoveRecoveryPartition(object sender, EventArgs e)
        {
            // Only entries built when a recovery partition existed call this, but the null check
            // still prevents dispatching when the owner has not assigned _RemoveRPEvent.
            if (this._RemoveRPEvent == null)
            {
                return;
            }
            this.Dispatcher.BeginInvoke(this._RemoveRPEvent, new object[2]);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

        }
    }
}
