/*
 * Builds the recovery-media chooser and reacts to inserted media. When the control loads, a
 * background worker fetches the recovery media requirements; on completion, updateSupportedMedia
 * fills _panel with one item per usable media type, based on those requirements and the drive's
 * writable disc profiles. MediaArriveEvent is then fed each inserted drive: it maps the drive and
 * disc type to a media type, highlights the matching item, stops the waiting animation and shows
 * the drive's label, model and size with the confirm controls. Yes and No raise the owner's events
 * through the Dispatcher; No, or DeviceChanged, clears the selection and restarts the wait.
 * _HighlightedItem and bMediaArrived carry the selection state between these handlers.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

using Rebecca.Animations;
using Rebecca.Controls;
using Rebecca.Managers;
using Rebecca.Units;
using System.IO;
using System.ComponentModel;

using BurnLibrary;
using BurnLibrary.Info;
using System.Management;

namespace Rebecca.Pages
{
    public partial class RequestMediaPage : UserControl
    {
        /// <summary>
        /// Raised with a null sender, queued on the Dispatcher, by the Home button and by No while
        /// no media has been accepted.
        /// </summary>
        public EventHandler                     _HomeButtonEvent;
        /// <summary>
        /// Raised by Yes. Through Dispatcher.BeginInvoke the handler receives the argument list as
        /// its sender: [0] the drive letter and [1] the RecoveryMediaRequirement of the highlighted
        /// type.
        /// </summary>
        public EventHandler                     _ContinueWithInsertedMediaEvent;
        /// <summary>
        /// Raised with a null sender when No withdraws media that was already accepted.
        /// </summary>
        public EventHandler                     _CancelInsertedMediaEvent;
        /// <summary>
        /// Null until the background requirement check completes. GetMediaRequirement treats null
        /// as "no requirements", so no media items can be built before then.
        /// </summary>
        List<RecoveryMediaRequirement>          _MediaRequirementList = null;
        /// <summary>
        /// Recreated each time the page starts waiting for media, and set to null once media is
        /// accepted. MediaArriveEvent calls StopAnimation on it when a wait is running.
        /// </summary>
        LoadingAni1c14                          _LoadingAni = null;
        /// <summary>
        /// Non-null while a media item is selected for the inserted drive. While it is set,
        /// MediaArriveEvent ignores further arrivals, and DeviceChanged treats a device change as a
        /// cancel.
        /// </summary>
        UCRDMediaTypeItem                       _HighlightedItem = null;
        /// <summary>
        /// Drive letter without a colon or backslash, for example "E". Code builds paths such as
        /// "E:\recovery\..." and "E:\\ " labels from it, and DriveInfo accepts the bare letter.
        /// </summary>
        string                                  _DriveLetter = "";
        /// <summary>
        /// Set true only at the end of a successful MediaArriveEvent. ButtonNo_Click reads it to
        /// choose between leaving the page and withdrawing the inserted media.
        /// </summary>
        public bool                             bMediaArrived = false;

        /// <summary>
        /// Static, so a limit read from the config file by any instance applies to all later
        /// instances. If the recovery partition's used space in GB exceeds this value, the USB item
        /// is dimmed.
        /// </summary>
        public static int IMG_MAX_SIZE_GB = 32;

        public RequestMediaPage()
        {
            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format("--- start ---"));        
            
            InitializeComponent();

            string Lang = TranslationManager.Lang;

            // For these three language codes every text control and button gets the JhengHei font
            // at normal weight. The font change happens before the recovery-partition check, so it
            // applies even when the constructor returns early.
            if ((Lang == "zh-hk") || (Lang == "zh-tw") || (Lang == "zh-tz"))
            {
                FontFamily f = new FontFamily("Microsoft JhengHei");

                _InsertMediaTextBlock.FontFamily = f;
                _AnalyzingHWTextBlock.FontFamily = f;
                _ContinueText.FontFamily = f;
                _usbPrompt.FontFamily = f;
                _FormatText.FontFamily = f;
                _HomeButton.FontFamily = f;
                _NoButton.FontFamily = f;
                _YesButton.FontFamily = f;
                _Subtitle.FontFamily = f;

                _InsertMediaTextBlock.FontWeight = FontWeights.Normal;
                _AnalyzingHWTextBlock.FontWeight = FontWeights.Normal;
                _ContinueText.FontWeight = FontWeights.Normal;
                _usbPrompt.FontWeight = FontWeights.Normal;
                _FormatText.FontWeight = FontWeights.Normal;
                _HomeButton.FontWeight = FontWeights.Normal;
                _NoButton.FontWeight = FontWeights.Normal;
                _YesButton.FontWeight = FontWeights.Normal;
                _Subtitle.FontWeight = FontWeights.Normal;
            }

            // Without a recovery partition, the page keeps empty prompt texts and skips the config
            // limit.
            if (!RecoveryPartitionManager.Exists)
            {
                LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, "- No RP & return");
                return;
            }

            // init UI string
            _AnalyzingHWTextBlock.Text = TranslationManager.GetString(646);
            _usbPrompt.Text = TranslationManager.GetString(665);
            

            INIParser ini = new INIParser(Window1.CONFIG_FILE);
            // A missing key reads as null, and Convert.ToInt16(null) returns 0. Zero or a negative
            // value keeps the current limit, so only a positive USBMAXSIZEGB overrides it.
            int limit = Convert.ToInt16(ini.Read("UCRD", "USBMAXSIZEGB"));
            if (limit > 0)
            {
                IMG_MAX_SIZE_GB = limit;                
            }

            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format("--- end ---"));
        }
        /// <summary>
        /// Linear search that returns the first requirement whose MediaType matches. It returns
        /// null when the list is not loaded yet or no entry has that type; updateSupportedMedia
        /// then skips that media item, and ButtonYes_Click passes the null on.
        /// </summary>
        private RecoveryMediaRequirement GetMediaRequirement( RecoveryMediaRequirement.MEDIA_TYPE mediaType)
        {
            if (_MediaRequirementList == null)
            {
                return null;
            }

            for (int i = 0; i < _MediaRequirementList.Count; i++)
            {
                RecoveryMediaRequirement rmr = _MediaRequirementList[i];
                if (rmr.MediaType == mediaType)
                    return rmr;
            }

            return null;
        }
        /// <summary>
        /// A device change while an item is highlighted is handled as a No click. MediaArriveEvent
        /// sets _HighlightedItem and bMediaArrived together, so this normally takes the withdraw
        /// path: the selection is cleared and _CancelInsertedMediaEvent is raised.
        /// </summary>
        public void DeviceChanged() 
        {
            if (_HighlightedItem != null)
                ButtonNo_Click(null, null);
        }

        /// <summary>
        /// Runs on the worker thread, because querying the writable disc profiles can take time.
        /// The list is returned through e.Result to the completion handler.
        /// </summary>
        void ODDCapabilityChecker_DoWork(object sender, DoWorkEventArgs e)
        {
            e.Result = MachineManager.GetWritableDiscTypeList();
        }
        /// <summary>
        /// Runs on the thread that started the worker. It rebuilds _panel from the new profile
        /// list.
        /// </summary>
        void ODDCapabilityChecker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            List <BurnLibrary.Info.PROFILE_TYPE> SupportedList = (List <BurnLibrary.Info.PROFILE_TYPE>) e.Result;
            
            updateSupportedMedia(SupportedList);

            // updateSupportedMedia has already replaced every panel item, so the highlighted
            // control is no longer shown. The selection is cleared, the confirm controls are hidden
            // and the waiting animation is recreated and started, putting the page back into its
            // waiting state.
            if (_HighlightedItem != null)
            {
                _YesButton.Visibility = Visibility.Hidden;
                _ContinueText.Visibility = Visibility.Hidden;
                _FormatText.Visibility = Visibility.Hidden;
                _RemovableMediaModelName.Visibility = Visibility.Hidden;
                _HighlightedItem.Unhighlight();
                _HighlightedItem = null;

                _LoadingAniHolder.Visibility = Visibility.Visible;
                this._LoadingAni = new LoadingAni1c14();
                this._LoadingAniHolder.Child = this._LoadingAni;
                _LoadingAni.Visibility = Visibility.Visible;
                _LoadingAni.StartAnimation();
            }
        } //ODDCapabilityChecker_RunWorkerCompleted

        /// <summary>
        /// Receives the result of Director.Worker_GetRecoveryMediaRequirement. If either the args
        /// or the result is null, the panel stays empty and the analyzing text stays visible.
        /// </summary>
        private void MediaRequirementChecker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e == null)
            {
                LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, "RunWorkerCompletedEventArgs is null");
                return;
            }
            if (e.Result == null)
            {
                LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, "RunWorkerCompletedEventArgs.Result is null");
                return;
            }

            _MediaRequirementList = (List<RecoveryMediaRequirement>)e.Result;
            // The writable profiles are queried here on the UI thread, after the slow requirement
            // check has finished in the background.
            List<BurnLibrary.Info.PROFILE_TYPE> SupportedList = MachineManager.GetWritableDiscTypeList();

            updateSupportedMedia(SupportedList);

            // Same reset as in ODDCapabilityChecker_RunWorkerCompleted; this one also shows
            // _usbPrompt.
            if (_HighlightedItem != null)
            {
                _YesButton.Visibility = Visibility.Hidden;
                _ContinueText.Visibility = Visibility.Hidden;
                _FormatText.Visibility = Visibility.Hidden;
                _RemovableMediaModelName.Visibility = Visibility.Hidden;
                _HighlightedItem.Unhighlight();
                _HighlightedItem = null;

                _LoadingAniHolder.Visibility = Visibility.Visible;
                this._LoadingAni = new LoadingAni1c14();
                this._LoadingAniHolder.Child = this._LoadingAni;
                _LoadingAni.Visibility = Visibility.Visible;
                _LoadingAni.StartAnimation();
                _usbPrompt.Visibility = Visibility.Visible;
            }
        } //MediaRequirementChecker_RunWorkerCompleted
        
        /// <summary>
        /// Rebuilds _panel in a fixed order: USB flash drive, then either a no-recorder entry or
        /// the DVD and DVD_DL entries. An item is added only when GetMediaRequirement has a
        /// requirement for its type. At the end the insert prompt replaces the analyzing text.
        /// </summary>
        private void updateSupportedMedia(List<BurnLibrary.Info.PROFILE_TYPE> mediaTypeList)
        {
            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, "--- start ---");
            try
            {
                this._panel.Children.Clear();

                #region --- Add media type option into Panel ---

                // --- Add USB flash dr  ive ---
                RecoveryMediaRequirement.MEDIA_TYPE mediaType = RecoveryMediaRequirement.MEDIA_TYPE.USB_FLASH_DRIVE;
                RecoveryMediaRequirement mediaRequirement = GetMediaRequirement(mediaType);
                LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, "RecoveryMediaRequirement.MEDIA_TYPE.USB_FLASH_DRIVE");
                if (mediaRequirement != null)
                {
                    // The recovery partition's used space in GB is written into the "00"
                    // placeholder of string 607 and compared with IMG_MAX_SIZE_GB.
                    Int64 UsedSpaceInGB = UnitConvert.ByteToGB(RecoveryPartitionManager.GetRPUsedSpaceInByte());
                    string mediaCountLabelString = TranslationManager.GetString(607).Replace("00", UsedSpaceInGB.ToString());
                    double PanelItemOpacity = 1;
                    string gotoRecoveryLabel = TranslationManager.GetString(606);

                    // Example: with 40 GB used and the default limit of 32, the USB item is still
                    // added but drawn at opacity 0.1 with blank labels, and _usbPrompt is shown.
                    // At 32 GB or less it stays at opacity 1.
                    if(UsedSpaceInGB > IMG_MAX_SIZE_GB) {
                      PanelItemOpacity = 0.1;
                      gotoRecoveryLabel = "";
                      mediaCountLabelString = "";
                      _usbPrompt.Visibility = Visibility.Visible;
                    }

                    UCRDMediaTypeItem ucMediaTypeItem = new UCRDMediaTypeItem(mediaType, gotoRecoveryLabel, mediaCountLabelString, mediaRequirement.MediaCount, PanelItemOpacity);
                    this._panel.Children.Add(ucMediaTypeItem);
                    LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, "Add USB Flash Drive to Panel");
                }

                List<BurnLibrary.Info.PROFILE_TYPE> SupportedWritableList = mediaTypeList;
                // A null list returns from inside the try block, so the visibility changes at the
                // end of the method are skipped and the analyzing text stays visible.
                if (SupportedWritableList == null)
                {
                    LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, "SupportedWritableList = null");
                    return;
                }
                else
                    LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format("SupportedWritableList.Count={0}", SupportedWritableList.Count));

                // An empty list means the machine has no recorder. A NO_RECORDER item with count
                // -1 is added, and no DVD entries are built.
                if (SupportedWritableList.Count == 0)
                {
                    //No Recorder
                    UCRDMediaTypeItem ucMediaTypeItem = new UCRDMediaTypeItem(RecoveryMediaRequirement.MEDIA_TYPE.NO_RECORDER, TranslationManager.GetString(638), TranslationManager.GetString(639), -1, 1);
                    this._panel.Children.Add(ucMediaTypeItem);
                }
                else
                {
                    if (HasCapability(ref SupportedWritableList, RecoveryMediaRequirement.MEDIA_TYPE.DVD))
                    {
                        //--- Add DVD ---
                        LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, "RecoveryMediaRequirement.MEDIA_TYPE.DVD - start");
                        mediaType = RecoveryMediaRequirement.MEDIA_TYPE.DVD;
                        mediaRequirement = GetMediaRequirement(mediaType);
                        if (mediaRequirement != null)
                        {
                            // Strings 609 and 610 are used for DVD_DL; here 609's "00" placeholder
                            // holds the number of discs the DVD requirement asks for.
                            string mediaCountLabelString = TranslationManager.GetString(609).Replace("00", mediaRequirement.MediaCount.ToString());
                            UCRDMediaTypeItem ucMediaTypeItem = new UCRDMediaTypeItem(RecoveryMediaRequirement.MEDIA_TYPE.DVD, TranslationManager.GetString(608), mediaCountLabelString, mediaRequirement.MediaCount, 1);
                            this._panel.Children.Add(ucMediaTypeItem);
                            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, "Add DVD to Panel");
                        }
                        LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, "RecoveryMediaRequirement.MEDIA_TYPE.DVD - end");
                    }

                    if (HasCapability(ref SupportedWritableList, RecoveryMediaRequirement.MEDIA_TYPE.DVD_DL))
                    {
                        //--- Add DVD DL ---
                        LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, "RecoveryMediaRequirement.MEDIA_TYPE.DVD_DL - start");
                        mediaType = RecoveryMediaRequirement.MEDIA_TYPE.DVD_DL;
                        mediaRequirement = GetMediaRequirement(mediaType);
                        if (mediaRequirement != null)
                        {
                            string mediaCountLabelString = TranslationManager.GetString(609).Replace("00", mediaRequirement.MediaCount.ToString());
                            UCRDMediaTypeItem ucMediaTypeItem = new UCRDMediaTypeItem(RecoveryMediaRequirement.MEDIA_TYPE.DVD_DL, TranslationManager.GetString(610), mediaCountLabelString, mediaRequirement.MediaCount, 1);
                            this._panel.Children.Add(ucMediaTypeItem);

                            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, "Add DVD DL to Panel");
                        }
                        LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, "RecoveryMediaRequirement.MEDIA_TYPE.DVD_DL - end");
                    }

                    #endregion --- Add media type option into Panel ---
                }
            }
            catch (Exception ex)
            {
                // Any exception while building the panel is logged under this label, and the text
                // toggling below still runs.
                string errMsg = string.Format("RequestMediaPage.ODDCapabilityChecker_RunWorkerCompleted");
                LogManager.LogException(errMsg, ex);
            }   

            _InsertMediaTextBlock.Visibility = Visibility.Visible;
            _AnalyzingHWTextBlock.Visibility = Visibility.Hidden;

            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, "--- end ---");
        }   //updateSupportedMedia

        /// <summary>
        /// True if the list contains any one of the profiles that belong to the media category. For
        /// a category with no case here, it returns false. updateSupportedMedia asks only about DVD
        /// and DVD_DL.
        /// </summary>
        public bool HasCapability(ref List<BurnLibrary.Info.PROFILE_TYPE> SupportedWritableList, RecoveryMediaRequirement.MEDIA_TYPE MediaType)
        {
            switch(MediaType)
            {
                case RecoveryMediaRequirement.MEDIA_TYPE.DVD:
                    if (SupportedWritableList.Contains(BurnLibrary.Info.PROFILE_TYPE.DVD_MINUS_R) ||
                        SupportedWritableList.Contains(BurnLibrary.Info.PROFILE_TYPE.DVD_MINUS_RW_RESTRICTED_OVERWRITE) ||
                        SupportedWritableList.Contains(BurnLibrary.Info.PROFILE_TYPE.DVD_PLUS_R) ||
                        SupportedWritableList.Contains(BurnLibrary.Info.PROFILE_TYPE.DVD_PLUS_RW))
                        {
                        return true;
                        }
                    break;
                case RecoveryMediaRequirement.MEDIA_TYPE.DVD_DL:
                    if (SupportedWritableList.Contains(BurnLibrary.Info.PROFILE_TYPE.DVD_MINUS_R_DL_SEQUENTIAL) ||
                        SupportedWritableList.Contains(BurnLibrary.Info.PROFILE_TYPE.DVD_MINUS_R_DL_JUMP) ||
                        SupportedWritableList.Contains(BurnLibrary.Info.PROFILE_TYPE.DVD_PLUS_R_DL) ||
                        SupportedWritableList.Contains(BurnLibrary.Info.PROFILE_TYPE.DVD_PLUS_RW_DL))
                        {
                        return true;
                        }
                    break;
                case RecoveryMediaRequirement.MEDIA_TYPE.BD:
                if (SupportedWritableList.Contains(BurnLibrary.Info.PROFILE_TYPE.BD_R) ||
                    SupportedWritableList.Contains(BurnLibrary.Info.PROFILE_TYPE.BD_R_RANDOM) ||
                    SupportedWritableList.Contains(BurnLibrary.Info.PROFILE_TYPE.BD_RE))
                    {
                    return true;
                    }
                break;
            }

            return false;
        }   //HasCapability

        /// <summary>
        /// Runs each time the control is loaded. It resets labels and visibility, clears
        /// bMediaArrived, and starts the requirement check on a BackgroundWorker. Because the
        /// worker is created on the UI thread, its completion handler runs on the UI thread.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, "--- start ---");
            
            // A fresh animation is created here. MediaArriveEvent later stops it, so media
            // arriving before Loaded has no animation to stop.
            this._LoadingAni = new LoadingAni1c14();
            this._LoadingAniHolder.Child = this._LoadingAni;

            // --- init ---
            _HomeButton.Content = TranslationManager.GetString(600);
            _Subtitle.Text = TranslationManager.GetString(601);
            _InsertMediaTextBlock.Text = TranslationManager.GetString(605);
            _ContinueText.Text = TranslationManager.GetString(611);
            _YesButton.Content = TranslationManager.GetString(103);
            _NoButton.Content = TranslationManager.GetString(102);

            _usbPrompt.Visibility = Visibility.Hidden;
            _YesButton.Visibility = Visibility.Hidden;
            _HomeButton.Visibility = Visibility.Collapsed;
            _ContinueText.Visibility = Visibility.Hidden;
            _FormatText.Visibility = Visibility.Hidden;
            _RemovableMediaModelName.Visibility = Visibility.Hidden;
            bMediaArrived = false;

            //use new thread to get MediaRequirementList, because it needs to spend time checking space
            BackgroundWorker MediaRequirementChecker = new BackgroundWorker();
            MediaRequirementChecker.DoWork += new DoWorkEventHandler(Director.Worker_GetRecoveryMediaRequirement);
            MediaRequirementChecker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(MediaRequirementChecker_RunWorkerCompleted);
            // The animation starts right after the worker, so it runs during the requirement check
            // and keeps running until media arrives.
            MediaRequirementChecker.RunWorkerAsync();
            
            _LoadingAni.StartAnimation();
 
            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, "--- end ---");
            
        } //UserControl_Loaded

        /// <summary>
        /// Completion handler that does the same UI switch as the end of MediaArriveEvent: it
        /// removes the animation, shows the confirm controls and fills the drive label.
        /// _DriveLetter must already hold a letter, because DriveInfo is built from it.
        /// </summary>
        void worker_StopAniCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            _LoadingAniHolder.Visibility = Visibility.Hidden;

            this._LoadingAniHolder.Child = null;

            this._LoadingAni = null;
            _NoButton.IsEnabled = true;

            _YesButton.Visibility = Visibility.Visible;
            _HomeButton.Visibility = Visibility.Visible;
            _ContinueText.Visibility = Visibility.Visible;

            _FormatText.Visibility = Visibility.Visible;

            DriveInfo di = new DriveInfo(_DriveLetter);

            //Show model name and size
            if (di.VolumeLabel != "")
                _RemovableMediaModelName.Text = _DriveLetter + ":\\ (" + di.VolumeLabel + ") " + GetDriveModelNameFromDriveLetter(_DriveLetter) + " " + di.TotalSize.ToString();
            else
                _RemovableMediaModelName.Text = _DriveLetter + ":\\ " + GetDriveModelNameFromDriveLetter(_DriveLetter) + " " + di.TotalSize.ToString();

            _RemovableMediaModelName.Visibility = Visibility.Visible;


        } //Worker_StopAniCompleted

        /// <summary>
        /// Called with a List&lt;object&gt; of exactly three entries: drive letter (string),
        /// DriveType and DISC_TYPE. Anything else is ignored. It only selects media when nothing is
        /// highlighted yet. If the drive maps to a media type, the matching panel item is
        /// highlighted and the page switches to confirm mode.
        /// </summary>
        public void MediaArriveEvent(object obj, EventArgs arg)
        {
            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, "--- start ---");
            if (obj == null)
            {
                return;
            }

            if (_HighlightedItem != null)
            {
                LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, "\tDon't high media agagin!");
                return;
            }

            List<object> list = (List<object>)obj;
            if (list.Count != 3)
            {
                LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format("\tlist.Count!=3"));
                return;
            }

            //refresh the writable media list on media arrival, otherwise there is no new writable list.
            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format("\tdriveLetter={0}, dirveType={1}, discType={2}", list[0], list[1], list[2]));
            // The panel is rebuilt first, because a disc drive's writable profiles are read again
            // on each arrival. The highlight search below then runs over the fresh items.
            List<BurnLibrary.Info.PROFILE_TYPE> mediaTypeList = MachineManager.GetWritableDiscTypeList();
            updateSupportedMedia(mediaTypeList);
            
            _DriveLetter = (string)list[0];
            DriveType driveType = (DriveType)list[1];
            DISC_TYPE discType = (DISC_TYPE)list[2];

            //--- Recovery partition File Check ---
            if (File.Exists(string.Format(@"{0}:\recovery\_CNBRP2.FLG", _DriveLetter)))
            {
                LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format(@"Found RP {0}:\recovery\_CNBRP2.FLG", _DriveLetter));
            }

            RecoveryMediaRequirement.MEDIA_TYPE mediaType = RecoveryMediaRequirement.MEDIA_TYPE.UNKNOWN;

            switch (driveType)
            {
                case DriveType.CDRom:
                    // Only DVD+R and DVD-R select DVD, and only the two dual-layer R types select
                    // DVD_DL. Other disc types are logged and ignored, leaving the page waiting.
                    // The disc label shows no size, and the format warning is cleared.
                    switch (discType)
                    {
                        case BurnLibrary.Info.DISC_TYPE.DVD_PLUS_R:
                        case BurnLibrary.Info.DISC_TYPE.DVD_MINUS_R:
                            mediaType = RecoveryMediaRequirement.MEDIA_TYPE.DVD;
                            this._FormatText.Text = "";
                            this._FormatText.Visibility = Visibility.Collapsed;
                            DriveInfo di = new DriveInfo(_DriveLetter);
                            _RemovableMediaModelName.Text = _DriveLetter + ":\\ " + GetDriveModelNameFromDriveLetter(_DriveLetter);
                            _RemovableMediaModelName.Visibility = Visibility.Visible;
                            break;
                        case BurnLibrary.Info.DISC_TYPE.DVD_DL_PLUS_R:
                        case BurnLibrary.Info.DISC_TYPE.DVD_DL_MINUS_R:
                            mediaType = RecoveryMediaRequirement.MEDIA_TYPE.DVD_DL;
                            this._FormatText.Text = "";
                            this._FormatText.Visibility = Visibility.Collapsed;
                            DriveInfo di1 = new DriveInfo(_DriveLetter);
                            _RemovableMediaModelName.Text = _DriveLetter + ":\\ " + GetDriveModelNameFromDriveLetter(_DriveLetter);
                            _RemovableMediaModelName.Visibility = Visibility.Visible;
                            break;
                        default:
                            string errMsg = string.Format("\tMediaArriveEvent - discType = {0}", discType);
                            LogManager.LogMsg(LogManager.E_LEVEL.EXCEPTION, errMsg);
                            return;
                    }
                    break;

                case DriveType.Removable:
                    mediaType = RecoveryMediaRequirement.MEDIA_TYPE.USB_FLASH_DRIVE;
                    // String 666's "00" placeholder gets the recovery partition's used GB, giving
                    // the warning shown before a USB drive is formatted.
                    string prompt_Format = TranslationManager.GetString(666).Replace("00", UnitConvert.ByteToGB(RecoveryPartitionManager.GetRPUsedSpaceInByte()).ToString());
                    this._FormatText.Text = prompt_Format;
                    this._FormatText.Visibility = Visibility.Visible;
                    DriveInfo di_U = new DriveInfo(_DriveLetter);
                    if (!string.IsNullOrEmpty(di_U.VolumeLabel))
                    {
                        LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format("di.VolumeLabel:{0}", di_U.VolumeLabel));
                        _RemovableMediaModelName.Text = _DriveLetter + ":\\ (" + di_U.VolumeLabel + ") " + GetDriveModelNameFromDriveLetter(_DriveLetter) + " " + di_U.TotalSize.ToString();
                    }
                    else
                    {
                        _RemovableMediaModelName.Text = _DriveLetter + ":\\ " + GetDriveModelNameFromDriveLetter(_DriveLetter) + " " + di_U.TotalSize.ToString();
                    }

                    LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format("this._RemovableMediaModelName.Text:{0}", _RemovableMediaModelName.Text));                
                    _RemovableMediaModelName.Visibility = Visibility.Visible;
                    break;

                // Director rates the fixed drive. Only the two flash-drive nomination values make
                // it a USB flash drive choice; any other fixed drive is ignored without a log
                // entry.
                case DriveType.Fixed: //DriveType.Fixed: It might be Recovery Partition or USB Flash Disk
                    int NominationValue = Director.GetDriveNominationValueFromDriveLetter(_DriveLetter);
                    LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format("\tCheck NominationValue DriveLetter:{0}", _DriveLetter)); 
                    LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format("\tFixed Media NominationValue:{0}", NominationValue));
                    if (NominationValue == (int)MediaNomination.USB_FLASH_DRIVE_OTHER || NominationValue == (int)MediaNomination.USB_FLASH_DRIVE_CANON)
                    {
                        mediaType = RecoveryMediaRequirement.MEDIA_TYPE.USB_FLASH_DRIVE;
                        string prompt_FormatFixed = TranslationManager.GetString(666).Replace("00", UnitConvert.ByteToGB(RecoveryPartitionManager.GetRPUsedSpaceInByte()).ToString());
                        this._FormatText.Text = prompt_FormatFixed;
                        this._FormatText.Visibility = Visibility.Visible;
                        DriveInfo di_Fixed = new DriveInfo(_DriveLetter);
                        if (di_Fixed.VolumeLabel != "")
                        {
                            _RemovableMediaModelName.Text = _DriveLetter + ":\\ (" + di_Fixed.VolumeLabel + ") " + GetDriveModelNameFromDriveLetter(_DriveLetter) + " " + di_Fixed.TotalSize.ToString();
                        }
                        else
                        {
                            _RemovableMediaModelName.Text = _DriveLetter + ":\\ " + GetDriveModelNameFromDriveLetter(_DriveLetter) + " " + di_Fixed.TotalSize.ToString();
                        }
                        _RemovableMediaModelName.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        return;
                    }
                    break;

                default:
                    string strErr = string.Format("\tdriveType = {0}", driveType);
                    LogManager.LogMsg(LogManager.E_LEVEL.EXCEPTION, strErr);
                    return;
            }

            try
            {
                // Highlights the first panel item of the chosen type. A dimmed USB item still
                // matches. If no item has the type, nothing can be confirmed: the drive's labels
                // are hidden again and the page keeps waiting.
                for (int i = 0; i < _panel.Children.Count; i++)
                {
                    if(_panel.Children[i] is UCRDMediaTypeItem)
                    {
                        UCRDMediaTypeItem ucItem = _panel.Children[i] as UCRDMediaTypeItem;
                        if (ucItem.MediaType == mediaType)
                        {
                            ucItem.Highlight();
                            _HighlightedItem = ucItem;
                            break;
                        }
                    } //if

                }   //for
                if (_HighlightedItem == null)
                {
                    LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format("\tNo panel item for mediaType = {0}", mediaType));
                    _FormatText.Visibility = Visibility.Hidden;
                    _RemovableMediaModelName.Visibility = Visibility.Hidden;
                    return;
                }

                // _LoadingAni is null when media arrives before the page was loaded.
                if (_LoadingAni != null)
                {
                    _LoadingAni.StopAnimation();
                }

                _LoadingAniHolder.Visibility = Visibility.Hidden;

                this._LoadingAniHolder.Child = null;

                this._LoadingAni = null;
                _NoButton.IsEnabled = true;

                _YesButton.Visibility = Visibility.Visible;
                _HomeButton.Visibility = Visibility.Visible;
                _ContinueText.Visibility = Visibility.Visible;

                // For disc media _FormatText was emptied above, so showing it adds no text.
                _FormatText.Visibility = Visibility.Visible;

                bMediaArrived = true;
            }
            catch (Exception ex)
            {
                LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, ex.Message);
            }
 


            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, "--- end ---");
        }   //MediaArriveEvent
         
        /// <summary>
        /// Does nothing unless a continue handler is attached. It depends on MediaArriveEvent
        /// having set _HighlightedItem and _DriveLetter.
        /// </summary>
        private void ButtonYes_Click(object sender, RoutedEventArgs e)
        {
            if (_ContinueWithInsertedMediaEvent != null)
            {
                List<Object> arg = new List<object>();

                //Add DriveLetter
                arg.Add(_DriveLetter);

                // Add MediaTpye
                arg.Add(GetMediaRequirement(this._HighlightedItem.MediaType));

                // Choosing USB asks for confirmation first. String 673's "00" and "01"
                // placeholders get the labels of strings 102 and 105, and the message joins 670,
                // 671 and that text on separate lines. Cancel keeps the page as it is.
                if (this._HighlightedItem.MediaType == RecoveryMediaRequirement.MEDIA_TYPE.USB_FLASH_DRIVE)
                {
                    string messageString = TranslationManager.GetString(673);
                    string okString = TranslationManager.GetString(105);
                    string cancelString = TranslationManager.GetString(102);
                    messageString = messageString.Replace("00", cancelString);
                    messageString = messageString.Replace("01", okString);

                    StringBuilder strMessage = new StringBuilder();
                    strMessage.AppendFormat("{0}{1}", TranslationManager.GetString(670), Environment.NewLine);
                    strMessage.AppendFormat("{0}{1}", TranslationManager.GetString(671), Environment.NewLine);
                    strMessage.AppendFormat("{0}{1}", messageString , Environment.NewLine);
                    
                    MessageBoxResult mbr = MessageBox.Show(strMessage.ToString(), "", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
                    if (mbr == MessageBoxResult.Cancel)
                    {
                        return;
                    }
                }                    
                // Queued instead of called directly, so the next step runs after this click
                // handler returns. BeginInvoke passes arg as the handler's sender and null as its
                // EventArgs.
                this.Dispatcher.BeginInvoke(_ContinueWithInsertedMediaEvent, arg, null);
            }
        }

        /// <summary>
        /// Before any media is accepted, No leaves the page through _HomeButtonEvent. After
        /// acceptance it clears the drive and selection, restarts the waiting animation and raises
        /// _CancelInsertedMediaEvent.
        /// </summary>
        private void ButtonNo_Click(object sender, RoutedEventArgs e)
        {
            if (bMediaArrived == false)
            {
                if (_HomeButtonEvent != null)
                {
                    this.Dispatcher.BeginInvoke(_HomeButtonEvent, null, null);
                }

            }
            else
            {
                _HomeButton.Visibility = Visibility.Collapsed;
                _DriveLetter = "";
                _YesButton.Visibility = Visibility.Hidden;
                _ContinueText.Visibility = Visibility.Hidden;
                _FormatText.Visibility = Visibility.Hidden;
                _RemovableMediaModelName.Visibility = Visibility.Hidden;
                if (_HighlightedItem != null)
                {
                    _HighlightedItem.Unhighlight();
                    _HighlightedItem = null;

                    _LoadingAniHolder.Visibility = Visibility.Visible;
                    this._LoadingAni = new LoadingAni1c14();
                    this._LoadingAniHolder.Child = this._LoadingAni;
                    _LoadingAni.Visibility = Visibility.Visible;
                    _LoadingAni.StartAnimation();
                }

                // bMediaArrived is cleared only when a cancel handler is attached; otherwise it
                // stays true, and the next No takes this branch again.
                if (_CancelInsertedMediaEvent != null)
                {
                    bMediaArrived = false;
                    this._NoButton.Dispatcher.BeginInvoke(_CancelInsertedMediaEvent, null, null);
                }
            }
        }

        private void _HomeButton_Click(object sender, RoutedEventArgs e)
        {
            if (_HomeButtonEvent != null)
            {
                this.Dispatcher.BeginInvoke(_HomeButtonEvent, null, null);
            }
        }
        #region AddFunction
        /// <summary>
        /// Finds the disk model for a drive letter through WMI: logical disk to partitions,
        /// partitions to physical disk, then the Model of the Win32_DiskDrive with that DeviceID.
        /// Example: "E" becomes "E:", which leads to a partition such as "Disk #1, Partition #0"
        /// and then to a drive such as "\\.\PHYSICALDRIVE1". If several partitions or drives match,
        /// the last one wins. It returns an empty string when nothing matches or WMI throws a
        /// ManagementException.
        /// </summary>
        static string GetDriveModelNameFromDriveLetter(string driveLetter)
        {
            string ModelName = "";

            try
            {
                string dl = (driveLetter + ":");

                string deviceId = string.Empty;

                var query = @"ASSOCIATORS OF {Win32_LogicalDisk.DeviceID='" + EscapeWql(dl) + "'} WHERE AssocClass = Win32_LogicalDiskToPartition";

                ManagementObjectSearcher searcher = new ManagementObjectSearcher(query);
                ManagementObjectCollection collection = searcher.Get();



                foreach (ManagementObject partition in collection)
                {
                    query = @"ASSOCIATORS OF {Win32_DiskPartition.DeviceID='" + EscapeWql(Convert.ToString(partition["DeviceID"])) + "'} WHERE AssocClass = Win32_DiskDriveToDiskPartition";
                    ManagementObjectSearcher searcher2 = new ManagementObjectSearcher(query);
                    ManagementObjectCollection collection2 = searcher2.Get();

                    foreach (ManagementObject diskDrive in collection2)
                    {
                        deviceId = diskDrive["DeviceID"].ToString();
                    }
                    collection2.Dispose();
                    searcher2.Dispose();

                }
                collection.Dispose();
                searcher.Dispose();
                Console.WriteLine(deviceId);


                ManagementObjectSearcher searcher1 = new ManagementObjectSearcher(@"root\CIMV2",
            "SELECT * FROM Win32_DiskDrive");

                // Every Win32_DiskDrive is enumerated and compared by DeviceID. If deviceId is
                // still empty, no drive matches and ModelName stays empty.
                ManagementObjectCollection collection1 = searcher1.Get();
                foreach (ManagementObject queryObj in collection1)
                {
                    if (deviceId == queryObj["DeviceID"].ToString())
                    {
                        ModelName = queryObj["Model"].ToString();
                    }
                }
                collection1.Dispose();
                searcher1.Dispose();

            }
            catch (ManagementException e)
            {
                Console.WriteLine("error");
            }

            return ModelName;

        }

        /// <summary>
        /// Makes a value fit inside a single-quoted WQL string literal. Backslashes are doubled, so
        /// "\\.\PHYSICALDRIVE1" keeps its meaning, and single quotes are escaped so they cannot end
        /// the literal early.
        /// </summary>
        static string EscapeWql(string value)
        {
            return value.Replace("\\", "\\\\").Replace("'", "\\'");
        }
        #endregion
    }
}
