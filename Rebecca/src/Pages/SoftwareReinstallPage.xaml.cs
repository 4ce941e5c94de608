/*
 * Shows a list of installable software entries grouped by type and installs the checked ones one
 * after another. The constructor starts a BackgroundWorker that runs
 * Director.Worker_QuerySoftware, and on completion each valid entry goes through AddSoftwareEntry
 * into a lazily created per-type StackPanel headed by a catalog item. Checkbox changes reach
 * UpdateSelection, which keeps per-type selected counts that drive the description text and the
 * install button. Install runs as a chain of dispatcher posts: _Install_Click, then
 * FreezeSelection, then StartInstallSoftware. StartInstallSoftware starts one pending item and is
 * called again by that item's completeAction, until nothing is pending and the page returns to
 * IDLE.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Management;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;

using Rebecca.Units;
using Rebecca.Managers;
using Rebecca.Controls;

namespace Rebecca.Pages
{
    /// <summary>
    /// Interaction logic for SoftwareReinstallPage.xaml
    /// </summary>
    public partial class SoftwareReinstallPage : UserControl
    {
        /// <summary>
        /// Page phase: UpdateSelection acts only in IDLE, and INSTALLING lasts from an install
        /// click until StartInstallSoftware finds no pending item.
        /// </summary>
        public enum E_Status
        {
            IDLE = 0,
            INSTALLING,
        }
        /// <summary>
        /// Only this class sets it: INSTALLING in _Install_Click and back to IDLE when the install
        /// chain ends.
        /// </summary>
        public E_Status Status
        {
            get;
            private set;
        }
        /// <summary>
        /// True from construction until the Home button or the Cancel-labelled install button is
        /// clicked.
        /// </summary>
        public bool isActivated
        {
            get
            {
                return _isActived;
            }
        }
        /// <summary>
        /// Counts the entry rows shown now by walking every per-type panel; the type test skips the
        /// catalog header at index 0 of each panel.
        /// </summary>
        public uint SoftwareCount
        {
            get
            {
                uint count = 0;

                // Each child of _SwEntryStackPanel is taken to be one per-type panel built by
                // AddSoftwareEntry.
                for (int i = 0; i < _SwEntryStackPanel.Children.Count; i++)
                {
                    StackPanel panel = _SwEntryStackPanel.Children[i] as StackPanel;

                    for (int j = 0; j < panel.Children.Count; j++)
                    {
                        Object item = panel.Children[j];

                        if (item is SwListBoxItem)
                        {
                            count++;
                        }
                    }
                }

                return count;
            }
        }

        /// <summary>
        /// Builds the UI, sets up zeroed per-type counters and starts the background software
        /// query; entries appear later, when worker_QueryCompleted runs.
        /// </summary>
        public SoftwareReinstallPage()
        {
            // Set before anything else so isActivated reads true as soon as the page exists.
            _isActived = true;

            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format("--- start ---"));

            InitializeComponent();

            string lang = TranslationManager.Lang;

            // For these three language codes the header, description and both buttons get another
            // font family at normal weight.
            if (lang == "zh-hk" || lang == "zh-tw" || lang == "zh-tz")
            {
                FontFamily ft1 = new FontFamily("Microsoft JhengHei");
                _Subtitle.FontFamily = ft1;
                _description.FontFamily = ft1;
                _HomeBtn.FontFamily = ft1;
                _installButton.FontFamily = ft1;

                _Subtitle.FontWeight = FontWeights.Normal;
                _description.FontWeight = FontWeights.Normal;
                _HomeBtn.FontWeight = FontWeights.Normal;
                _installButton.FontWeight = FontWeights.Normal;
            }

            Status = E_Status.IDLE;

            _installButton.Content = TranslationManager.GetString(E_TRS_INDEX.IDX_INSTALL);
            // Install stays disabled until UpdateSelection sees at least one checked item.
            _installButton.IsEnabled = false;

            // "-- CALCULATING --" for installing
            string str_CALCULATING = string.Format("{0}...", TranslationManager.GetString(E_TRS_INDEX.IDX_CALCULATING));

            List<string> comp = new List<string>();

            comp.Add(TranslationManager.GetString(E_TRS_INDEX.IDX_INSTALL));
            comp.Add(str_CALCULATING);
            comp.Add(TranslationManager.GetString(E_TRS_INDEX.IDX_FINISH));

            for (int i = 0; i < comp.Count; i++)
            {
                string comp_str = comp[i];

                FormattedText t = new FormattedText(comp_str,
                                    System.Globalization.CultureInfo.GetCultureInfo(TranslationManager.Lang),
                                    TranslationManager.TextDirection,
                                    new Typeface("IXVEVO Simplified, Segoe UI, Arial, SimSun"),
                                    12,
                                    Brushes.Black);
            }

            // Both lists are indexed by (int)E_SOFTWARE_TYPE and need one zero per type before
            // AddSoftwareEntry or UpdateSelection index into them; _count holds entries added per
            // type and _selectedCount holds checked entries per type.
            _count = new List<int>((int)E_SOFTWARE_TYPE.COUNT);
            _selectedCount = new List<int>((int)E_SOFTWARE_TYPE.COUNT);

            for (int i = 0; i < (int)E_SOFTWARE_TYPE.COUNT; i++)
            {
                _count.Add(0);
                _selectedCount.Add(0);
            }

            // DoWork runs on a pool thread, and because the worker is created on the UI thread,
            // RunWorkerCompleted is raised back on it, so worker_QueryCompleted may touch controls
            // directly.
            BackgroundWorker worker = new BackgroundWorker();

            worker.DoWork += new DoWorkEventHandler(Director.Worker_QuerySoftware);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_QueryCompleted);
            worker.WorkerReportsProgress = true;
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// e.Result must be the List&lt;SoftwareEntry&gt; set by the DoWork handler; it is sorted
        /// by SoftwareEntry.CompareSoftwareEntry so rows within each panel follow that order.
        /// </summary>
        void worker_QueryCompleted(Object sender, RunWorkerCompletedEventArgs e)
        {
           List<SoftwareEntry> list = (List<SoftwareEntry>)e.Result;

            //Sort the software entries for reinstall page
            list.Sort(SoftwareEntry.CompareSoftwareEntry);

            for (int i = 0; i < list.Count; i++)
            {
                SoftwareEntry entry = list[i];

                // Entries whose IsValid is false are dropped and not counted.
                if (entry.IsValid)
                {
                    AddSoftwareEntry(entry);
                }
            }

            // The host is told the list is ready through a dispatcher post, so its handler runs
            // after this completion handler returns.
            if (_CompleteProcessPendingItem != null)
            {
                this.Dispatcher.BeginInvoke(_CompleteProcessPendingItem, new object[] { null, null });
            }
        }

        /// <summary>
        /// Texts set here use the translation current when the control loads; the description is
        /// rebuilt from the counters so far.
        /// </summary>
        private void UserControl_Loaded(Object sender, RoutedEventArgs e)
        {
            _HomeBtn.Content = TranslationManager.GetString(E_TRS_INDEX.IDX_HOME);
            _Subtitle.Text = TranslationManager.GetString(E_TRS_INDEX.IDX_LETS_REINSTALL);
            UpdateDescription();
        }

        /// <summary>
        /// Bubbling routed event registered for this page type; handlers attach through the
        /// FinishQuery wrapper below.
        /// </summary>
        public static readonly RoutedEvent FinishQueryEvent = EventManager.RegisterRoutedEvent(
            "FinishQuery", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SoftwareReinstallPage));

        public event RoutedEventHandler FinishQuery
        {
            add { AddHandler(FinishQueryEvent, value); }
            remove { RemoveHandler(FinishQueryEvent, value); }
        }

        /// <summary>
        /// Adds one row for SwEntry to its type's panel, creating and placing that panel on first
        /// use, then refreshes the header count and the page description. Any exception is logged
        /// and the entry is skipped.
        /// </summary>
        public void AddSoftwareEntry(SoftwareEntry SwEntry)
        {
            try
            {
                StackPanel panel = null;
                string title = "";

                // Picks the stored panel and translated title for the type and counts the entry;
                // for any other type panel stays null and title stays empty.
                switch (SwEntry.SwType)
                {
                    case E_SOFTWARE_TYPE.APP:
                        panel = _AppPanel;
                        title = TranslationManager.GetString(E_TRS_INDEX.IDX_APPLICATIONS);

                        _count[(int)E_SOFTWARE_TYPE.APP]++;
                        break;

                    case E_SOFTWARE_TYPE.DRIVER:
                        panel = _DriverPanel;
                        title = TranslationManager.GetString(E_TRS_INDEX.IDX_DRIVERS);
                        _count[(int)E_SOFTWARE_TYPE.DRIVER]++;
                        break;

                    case E_SOFTWARE_TYPE.HPUPDATE:
                        panel = _HPUpdatePanel;
                        title = TranslationManager.GetString(E_TRS_INDEX.IDX_HP_UPDATES);
                        _count[(int)E_SOFTWARE_TYPE.HPUPDATE]++;
                        break;
                }

                // First entry of a type: the panel is created, stored in its field and given a
                // catalog header as child 0, which the header update below relies on.
                if (panel == null)
                {
                    //Create panel if it not exist
                    panel = new StackPanel();

                    switch (SwEntry.SwType)
                    {
                        case E_SOFTWARE_TYPE.APP:
                            _AppPanel = panel;
                            break;

                        case E_SOFTWARE_TYPE.DRIVER:
                            _DriverPanel = panel;
                            break;

                        case E_SOFTWARE_TYPE.HPUPDATE:
                            _HPUpdatePanel = panel;
                            break;
                    }

                    SwListBoxCatalog catalogItem = new SwListBoxCatalog(title);
                    panel.Children.Add(catalogItem);

                    if (_SwEntryStackPanel.Children.Count == 0)
                    {
                        _SwEntryStackPanel.Children.Add(panel);
                    }
                    else if (panel == _AppPanel)
                    {
                        // Panels keep the order drivers, applications, HPUPDATE: an application
                        // panel goes after an existing driver panel, so index is 1 when drivers
                        // exist and 0 otherwise.
                        int index = 0;

                        if (_DriverPanel != null)
                        {
                            index++;
                        }

                        _SwEntryStackPanel.Children.Insert(index, panel);
                    }
                    else if (panel == _DriverPanel)
                    {
                        // Drivers always come first, so the driver panel goes to index 0 and
                        // pushes any other panels down.
                        _SwEntryStackPanel.Children.Insert(0, panel);
                    }
                    else if (panel == _HPUpdatePanel)
                    {
                        // HPUPDATE goes after whichever of the driver and application panels
                        // exist; with both present index is 2, which puts it last.
                        int index = 0;

                        if (_DriverPanel != null)
                        {
                            index++;
                        }

                        if (_AppPanel != null)
                        {
                            index++;
                        }

                        _SwEntryStackPanel.Children.Insert(index, panel);
                    }
                    else
                    {
                        // Only reached for a panel of another type when the container already
                        // holds panels; the catch below logs it and the entry is not added.
                        throw new Exception();
                    }
                }

                // The header is child 0 because it was the first child added when the panel was
                // created.
                SwListBoxCatalog catalog = panel.Children[0] as SwListBoxCatalog;

                switch (SwEntry.SwType)
                {
                    case E_SOFTWARE_TYPE.APP:
                    case E_SOFTWARE_TYPE.DRIVER:
                    case E_SOFTWARE_TYPE.HPUPDATE:
                        // Translated titles hold "00" as a count placeholder; for the third
                        // application added, "00" becomes "3".
                        catalog._title.Text = title.Replace("00", _count[(int)SwEntry.SwType].ToString());
                        break;

                    default:
                        break;
                }

                //Add list entry
                SwListBoxItem listBoxitem = new SwListBoxItem();

                listBoxitem._source = SwEntry;
                listBoxitem._title.Text = SwEntry.Title;
                // The version line is hidden when MachineManager.IscDTPlatforms is true.
                if (MachineManager.IscDTPlatforms)
                {
                    listBoxitem._ver.Visibility = Visibility.Collapsed;
                }
                else
                {
                    listBoxitem._ver.Visibility = Visibility.Visible;
                }

                var lang = TranslationManager.Lang.ToLower();
                if (lang == "zh-hk" || lang == "zh-tw" || lang == "zh-tz")
                {
                    FontFamily ft1 = new FontFamily("Microsoft JhengHei");
                    listBoxitem._ver.FontFamily = ft1;
                    listBoxitem._ver.FontWeight = FontWeights.Normal;
                }

                // The "00" placeholder in the version text is replaced with the entry's VendorVer.
                listBoxitem._ver.Text = TranslationManager.GetString(E_TRS_INDEX.IDX_VERSION_IS_00).Replace("00", SwEntry.VendorVer);
                listBoxitem._description.Text = SwEntry.Description;

                // Checkbox changes feed the per-type selected counts, and completeAction calls
                // StartInstallSoftware again so the next queued item can start.
                listBoxitem.CheckHandler += new EventHandler(UpdateSelection);
                listBoxitem.completeAction += new EventHandler(StartInstallSoftware);
                panel.Children.Add(listBoxitem);
                UpdateDescription();
            }
            catch (Exception e)
            {
                string ID = string.Format("SoftwareReinstallPage.AddSoftwareEntry");
                LogManager.LogException(ID, e);
            }
        }

        /// <summary>
        /// Handles a row's checkbox change: adjusts the selected count of that type, rebuilds the
        /// description and enables Install only when something is checked. Ignored during an
        /// install run.
        /// </summary>
        public void UpdateSelection(Object obj, EventArgs e)
        {
            //Only listen the selection event when (Status == E_Status.IDLE)
            if (Status != E_Status.IDLE)
            {
                return;
            }

            // obj must be a List<Object> whose item 0 is the row's E_SOFTWARE_TYPE and item 1 the
            // new checked state as bool.
            List<Object> argument = (List<Object>)obj;
            E_SOFTWARE_TYPE type = (E_SOFTWARE_TYPE)(argument[0]);
            bool isChecked = (bool)(argument[1]);
            int count;

            switch (type)
            {
                case E_SOFTWARE_TYPE.APP:
                case E_SOFTWARE_TYPE.DRIVER:
                case E_SOFTWARE_TYPE.HPUPDATE:
                    // Each check adds one and each uncheck removes one, so the count stays right
                    // only if every uncheck follows a counted check.
                    if (isChecked)
                    {
                        _selectedCount[(int)type]++;
                    }
                    else
                    {
                        _selectedCount[(int)type]--;
                    }
                    break;

                default:
                    break;
            }

            UpdateDescription();

            //prevent user to do anything if he does not select any item
            count = 0;
            count += _selectedCount[(int)E_SOFTWARE_TYPE.APP];
            count += _selectedCount[(int)E_SOFTWARE_TYPE.DRIVER];
            count += _selectedCount[(int)E_SOFTWARE_TYPE.HPUPDATE];

            // With nothing checked the button is disabled; Home becomes visible again, for
            // instance after an install run had hidden it.
            _installButton.IsEnabled = (count == 0) ? false : true;
            _HomeBtn.Visibility = Visibility.Visible;
            // After a finished run the button reads Cancel; checking an item turns it back into
            // Install.
            if (count  != 0) 
                 _installButton.Content = TranslationManager.GetString(E_TRS_INDEX.IDX_INSTALL);
        }

        /// <summary>
        /// Rebuilds _description from _count and _selectedCount; exceptions are logged and the old
        /// text stays.
        /// </summary>
        private void UpdateDescription()
        {
            try
            {
                int count = 0;
                count += _count[(int)E_SOFTWARE_TYPE.APP];
                count += _count[(int)E_SOFTWARE_TYPE.DRIVER];
                count += _count[(int)E_SOFTWARE_TYPE.HPUPDATE];

                int selectedCount = 0;
                selectedCount += _selectedCount[(int)E_SOFTWARE_TYPE.APP];
                selectedCount += _selectedCount[(int)E_SOFTWARE_TYPE.DRIVER];
                selectedCount += _selectedCount[(int)E_SOFTWARE_TYPE.HPUPDATE];

                // With no entries at all, a translated "none found" text replaces the breakdown.
                if (count == 0)
                {
                    string value = TranslationManager.GetString(E_TRS_INDEX.IDX_NO_APPLICATIONS_FOUND);
                    _description.Text = value;
                }
                else
                {
                    int appCount = 0;
                    int driverCount = 0;
                    int hpupdateCount = 0;
                    StringBuilder builder = new StringBuilder();

                    // With nothing checked the text shows the total and the breakdown uses all
                    // entries; otherwise it shows selected and total and the breakdown uses only
                    // selected ones.
                    if (selectedCount == 0)
                    {
                        // A single entry uses this fixed English phrase in place of the translated
                        // one.
                        if (count == 1)
                        {
                            builder.AppendFormat("{0} item, ", count);
                        }
                        else
                        {
                            builder.AppendFormat("{0}", TranslationManager.GetString(E_TRS_INDEX.IDX_ITEMS_SELECTED_00).Replace("00", count.ToString()));
                        }

                        appCount = _count[(int)E_SOFTWARE_TYPE.APP];
                        driverCount = _count[(int)E_SOFTWARE_TYPE.DRIVER];
                        hpupdateCount = _count[(int)E_SOFTWARE_TYPE.HPUPDATE];
                    }
                    else
                    {
                        // "00" is replaced before "01": with 2 of 5 checked, "00" becomes "2" and
                        // then "01" becomes "5".
                        string str = TranslationManager.GetString(E_TRS_INDEX.IDX_ITEMS_SELECTED_0001);
                        str = str.Replace("00", selectedCount.ToString());
                        str = str.Replace("01", count.ToString());
                        builder.AppendFormat("{0}", str);

                        appCount = _selectedCount[(int)E_SOFTWARE_TYPE.APP];
                        driverCount = _selectedCount[(int)E_SOFTWARE_TYPE.DRIVER];
                        hpupdateCount = _selectedCount[(int)E_SOFTWARE_TYPE.HPUPDATE];
                    }

                    #region calculate stock
                    // Counts of 0 and 1 both use the singular string, so zero applications reads
                    // in the singular form.
                    if (appCount <= 1)
                    {
                        builder.AppendFormat("{0} ", TranslationManager.GetString(E_TRS_INDEX.IDX_APPLICATION_00).Replace("00", appCount.ToString()));
                    }
                    else
                    {
                        builder.AppendFormat("{0} ", TranslationManager.GetString(E_TRS_INDEX.IDX_APPLICATIONS_00).Replace("00", appCount.ToString()));
                    }

                    if (driverCount <= 1)
                    {
                        builder.AppendFormat("{0} ", TranslationManager.GetString(E_TRS_INDEX.IDX_DRIVER_00).Replace("00", driverCount.ToString()));
                    }
                    else
                    {
                        builder.AppendFormat("{0} ", TranslationManager.GetString(E_TRS_INDEX.IDX_DRIVERS_00).Replace("00", driverCount.ToString()));
                    }

                    if (hpupdateCount <= 1)
                    {
                        builder.AppendFormat("{0}", TranslationManager.GetString(E_TRS_INDEX.IDX_HP_Update_00).Replace("00", hpupdateCount.ToString()));
                    }
                    else
                    {
                        builder.AppendFormat("{0}", TranslationManager.GetString(E_TRS_INDEX.IDX_HP_UPDATES_00).Replace("00", hpupdateCount.ToString()));
                    }

                    #endregion

                    var lang = TranslationManager.Lang.ToLower();
                    if (lang == "zh-hk" || lang == "zh-tw" || lang == "zh-tz")
                    {
                        FontFamily ft1 = new FontFamily("Microsoft JhengHei");
                        _description.FontFamily = ft1;
                        _description.FontWeight = FontWeights.Normal;
                    }

                    _description.Text = builder.ToString();
                }
            }
            catch (Exception e)
            {
                string ID = string.Format("SoftwareReinstallPage.UpdateDescription");
                LogManager.LogException(ID, e);
            }
        }

        /// <summary>
        /// Marks the page inactive and posts HomeButtonAction, which then runs after this click
        /// handler returns.
        /// </summary>
        private void _Home_Click(Object sender, RoutedEventArgs e)
        {
            _isActived = false;

            this.Dispatcher.BeginInvoke(HomeButtonAction, new object[] { null, null });
        }

        /// <summary>
        /// Starts an install run or, when the button shows the Cancel text set at the end of a run,
        /// leaves the page the same way Home does.
        /// </summary>
        private void _Install_Click(Object sender, RoutedEventArgs e)
        {
            // The Cancel text is set only by StartInstallSoftware when a run ends, so this branch
            // runs only after an install run.
            if (_installButton.Content == TranslationManager.GetString(E_TRS_INDEX.IDX_CANCEL))
            {
                _installButton.Content = TranslationManager.GetString(E_TRS_INDEX.IDX_INSTALL);
                _installButton.IsEnabled = false;
                _HomeBtn.Visibility = Visibility.Visible;
                _HomeBtn.IsEnabled = true;
                _isActived = false;
                this.Dispatcher.BeginInvoke(HomeButtonAction, new object[] { null, null });
                return;
            }

            string ID;

            try
            {
                // Set first so checkbox changes from now on are ignored by UpdateSelection and the
                // selected counts stay fixed for the run.
                Status = E_Status.INSTALLING;

                _HomeBtn.Visibility = Visibility.Hidden;
                _installButton.Visibility = Visibility.Hidden;

                // Cleared here and refilled by FreezeSelection, so only rows pending at this click
                // are queued.
                installingItemList.Clear();
                this.Dispatcher.BeginInvoke(new EventHandler(FreezeSelection), new object[] { null, null });
            }
            catch (Exception exception)
            {
                ID = string.Format("SoftwareReinstallPage._Install_Click");
                LogManager.LogException(ID, exception);
            }
        }

        /// <summary>
        /// Locks every row and queues, in display order (drivers, applications, HPUPDATE), the rows
        /// whose status is PENDING, then starts the install chain.
        /// </summary>
        private void FreezeSelection(Object obj, EventArgs args)
        {
            for (int i = 0; i < _SwEntryStackPanel.Children.Count; i++)
            {
                if (_SwEntryStackPanel.Children[i] is StackPanel)
                {
                    StackPanel panel = (StackPanel)_SwEntryStackPanel.Children[i];

                    for (int j = 0; j < panel.Children.Count; j++)
                    {
                        Object item = panel.Children[j];

                        if (item is SwListBoxItem)
                        {
                            SwListBoxItem listItem = (SwListBoxItem)item;

                            listItem.Freeze();

                            if (listItem.eStatus == SwListBoxItem.Status.PENDING)
                            {
                                installingItemList.Add(listItem);
                            }
                        }
                    }
                }
            }

            // Both flags are reset per run; HasSuccessInstall is static, so all instances share
            // it.
            HasInstallError = false;
            HasSuccessInstall = false;

            // The "Initial" string is not an int, so the first StartInstallSoftware call records
            // no return code.
            this.Dispatcher.BeginInvoke(new EventHandler(StartInstallSoftware), new object[] { "Initial", null });
        }

        /// <summary>
        /// Unlocks every row once the install chain has finished.
        /// </summary>
        private void UnfreezeSelection(Object obj, EventArgs args)
        {
            for (int i = 0; i < _SwEntryStackPanel.Children.Count; i++)
            {
                if (_SwEntryStackPanel.Children[i] is StackPanel)
                {
                    StackPanel panel = (StackPanel)_SwEntryStackPanel.Children[i];

                    for (int j = 0; j < panel.Children.Count; j++)
                    {
                        Object item = panel.Children[j];

                        if (item is SwListBoxItem)
                        {
                            SwListBoxItem listItem = (SwListBoxItem)item;

                            listItem.Unfreeze();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Static, so shared by all instances; set by any 0 or 3010 return code and read when the
        /// run ends.
        /// </summary>
        private static bool HasSuccessInstall = false;
        /// <summary>
        /// Called once to start the chain and again by each row's completeAction. When obj is an
        /// int it is the previous item's return code; then the next queued PENDING row is installed
        /// and the method returns, and when none is left the run ends.
        /// </summary>
        private void StartInstallSoftware(Object obj, EventArgs args)
        {
            string s_errorMsg, s_showMsg;
            // record the return code of previous installing operation
            if (obj is int)
            {
                // ErrorCode is static, so it keeps the last return code seen by any instance.
                ErrorCode = (int)obj;
                switch (ErrorCode)
                {
                    case 0:
                        HasSuccessInstall = true;
                        break;
                    case 3010: // software Installed successfully, machine requested reboot
                        HasSuccessInstall = true;
                        break;
                    // Any other code marks the run as failed and shows a modal box with the code
                    // in place of "00"; the chain then goes on with the next item.
                    default:
                        HasInstallError = true;

                        s_errorMsg = TranslationManager.GetString(E_TRS_INDEX.IDX_REINSTALL_REPORTS_00);
                        s_errorMsg = s_errorMsg.Replace("00", ErrorCode.ToString());
                        s_showMsg = string.Format("{0} {1}", TranslationManager.GetString(E_TRS_INDEX.IDX_INSTALLATION_ERROR), s_errorMsg);
                        MessageBox.Show(Application.Current.MainWindow, s_showMsg);
                        break;
                }
            }

            // Progress number for the item about to start: 1 plus the queued rows already
            // INSTALLED, so with 3 queued and one done the text reads "2 of 3".
            int currentCount = 1;
            int totalCount = 0;

            // The total is the selected count captured when Install was clicked, since
            // UpdateSelection ignores changes during the run.
            totalCount += _selectedCount[(int)E_SOFTWARE_TYPE.APP];
            totalCount += _selectedCount[(int)E_SOFTWARE_TYPE.DRIVER];
            totalCount += _selectedCount[(int)E_SOFTWARE_TYPE.HPUPDATE];

            for (int i = 0; i < _SwEntryStackPanel.Children.Count; i++)
            {
                StackPanel panel = (StackPanel)_SwEntryStackPanel.Children[i];

                for (int j = 0; j < panel.Children.Count; j++)
                {
                    Object item = panel.Children[j];

                    if (item is SwListBoxItem)
                    {
                        SwListBoxItem listItem = (SwListBoxItem)item;

                        // Only rows queued by FreezeSelection are considered; rows left PENDING
                        // outside the queue are not installed.
                        if (installingItemList.Contains(listItem))
                        {
                            if (listItem.eStatus == SwListBoxItem.Status.INSTALLED)
                            {
                                currentCount++;
                            }

                            // The first queued row still PENDING is installed; the return leaves
                            // the chain waiting for that row's completeAction.
                            if (listItem.eStatus == SwListBoxItem.Status.PENDING)
                            {
                                _installingTextBlock.Text = string.Format("{0} {1} of {2}", TranslationManager.GetString(E_TRS_INDEX.IDX_CALCULATING), currentCount, totalCount);
                                listItem.BringIntoView();
                                listItem.Install();
                                return;
                            }
                        }
                    }
                }
            }

            //Set the count to zero for reinstall complete
            _selectedCount[(int)E_SOFTWARE_TYPE.APP] = 0;
            _selectedCount[(int)E_SOFTWARE_TYPE.DRIVER] = 0;
            _selectedCount[(int)E_SOFTWARE_TYPE.HPUPDATE] = 0;

            // All selected counts were zeroed just above, so the description shows totals again
            // and UpdateSelection later counts from zero.
            UpdateDescription();


            // Unfreezing is posted, so rows unlock after this method returns.
            this.Dispatcher.BeginInvoke(new EventHandler(UnfreezeSelection), new object[] { null, null });

            // Back in IDLE, checkbox changes are counted again.
            Status = E_Status.IDLE;
            // The button now reads Cancel, so its next click goes home unless a checkbox change
            // first turns it back into Install; Home stays hidden until then.
            _installButton.Content = TranslationManager.GetString(E_TRS_INDEX.IDX_CANCEL);
            _installingTextBlock.Text = "";
            _installButton.Visibility = Visibility.Visible;
            if (PostInstallComplete != null)
            {
                // The host is notified only when at least one item in this run returned 0 or 3010;
                // a run with only failures sends nothing.
                if (HasSuccessInstall)
                {
                    StringBuilder builder = new StringBuilder();
                    builder.AppendFormat("{0}", TranslationManager.GetString(E_TRS_INDEX.IDX_REINSTALL_SUCCESSFUL));
                    builder.AppendFormat("\r\n");
                    builder.AppendFormat("{0}", TranslationManager.GetString(E_TRS_INDEX.IDX_REBOOT_REQUESTED));
                    string message = builder.ToString();
                    
                    // The message, success text and reboot request on two lines, is passed as the
                    // first argument of PostInstallComplete.
                    this.Dispatcher.BeginInvoke(PostInstallComplete, new object[] { message, null });
                    _installButton.Content = TranslationManager.GetString(E_TRS_INDEX.IDX_CANCEL);
                }
            }
        }

        /// <summary>
        /// Backing field of isActivated.
        /// </summary>
        bool _isActived;
        bool HasInstallError;
        /// <summary>
        /// Entries added per type, indexed by (int)E_SOFTWARE_TYPE; it only grows.
        /// </summary>
        List<int> _count;
        /// <summary>
        /// Checked entries per type, indexed the same way; zeroed when an install run ends.
        /// </summary>
        List<int> _selectedCount;
        /// <summary>
        /// The three per-type panels stay null until the first entry of their type is added.
        /// </summary>
        StackPanel _DriverPanel;
        StackPanel _AppPanel;
        StackPanel _HPUpdatePanel;
        /// <summary>
        /// Rows queued for the current run by FreezeSelection, in display order.
        /// </summary>
        List<SwListBoxItem> installingItemList = new List<SwListBoxItem>();
        /// <summary>
        /// Set by the host; posted once the background query results are added.
        /// </summary>
        public EventHandler _CompleteProcessPendingItem;
        /// <summary>
        /// Set by the host; posted when Home is clicked or when the button reads Cancel.
        /// </summary>
        public EventHandler HomeButtonAction;
        /// <summary>
        /// Set by the host; posted with a message when an install run had at least one success.
        /// </summary>
        public EventHandler PostInstallComplete;
        /// <summary>
        /// Last install return code seen; static, so shared across instances.
        /// </summary>
        static int ErrorCode;
    }
}
