/*
 * Drives one page of recovery-media creation: the constructor lays out a fixed list of step rows
 * (four for DVD, DVD DL and Blu-ray, three for a USB flash drive), and UserControl_Loaded starts a
 * BackgroundWorker for the first piece. Progress reports come back through worker_ProgressChanged,
 * which maps each reported stage onto row statuses, progress bars and descriptions by fixed index,
 * so the order of _EntryList is shared state that every handler depends on. When a disc piece
 * finishes and more remain, worker_RunWorkerCompleted shows a wait dialog, resets the rows and
 * starts a detector worker. A single detected disc advances _NthPiece and leads to
 * MediaArriveEvent, which starts the next burn with the same completion handler, so the loop
 * repeats until the last piece. Status flips between BUSY and IDLE around each run, and
 * PowerManager.DisableSleep(true) before each run is paired with DisableSleep(false) in the
 * completion, Home and Cancel handlers.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.ComponentModel;
using BurnLibrary.Info;
using Rebecca.Controls;
using Rebecca.Forms;
using Rebecca.Helpers;
using Rebecca.Managers;
using Rebecca.Managers.Language;
using Rebecca.Units;
using System.IO;

namespace Rebecca.Pages
{
    public partial class CreatingRecoveryMediaPage : UserControl
    {
        /// <summary>
        /// Coarse page state: BUSY is set just before a burn or flash worker starts, and IDLE is
        /// set as soon as worker_RunWorkerCompleted runs, whatever the result.
        /// </summary>
        public enum E_Status
        {
            IDLE,
            BUSY,
        }

        /// <summary>
        /// Public so a host can read it; it starts as IDLE, the enum's default value, until a
        /// worker is launched.
        /// </summary>
        public E_Status Status;

        /// <summary>
        /// Both events are raised through Dispatcher.BeginInvoke with two null arguments, so
        /// subscribers get a null sender and null EventArgs and run only after the current handler
        /// returns.
        /// </summary>
        public EventHandler HomeButtonEvent;
        public EventHandler CancelButtonEvent;

        /// <summary>
        /// Target drive for the disc or flash worker; MediaArriveEvent replaces it with the drive
        /// the detected disc was found in.
        /// </summary>
        private String _DriveLetter = "";
        /// <summary>
        /// The constructor treats the value 1 as the piece whose work starts on Loaded;
        /// InsertedMediaDetector_RunWorkerCompleted increments it before the next piece is burned.
        /// </summary>
        private int _NthPiece;    // Nth  piece for multipe-DVD-disc
        public EventHandler _PostCompleteEvent;
        /// <summary>
        /// Raised when the detector does not find exactly one matching disc, after _NthPiece has
        /// been incremented; with no subscriber the page stops after the detector finishes.
        /// </summary>
        public EventHandler WaitForDiscEvent;

        /// <summary>
        /// Read for MediaType and MediaCount by every handler and passed as is to each disc worker.
        /// </summary>
        private RecoveryMediaRequirement _MediaRequirement;  // need to update if _NthPiece change

        /// <summary>
        /// Unnamed mutex that guards the body of worker_ProgressChanged; each early return in that
        /// handler releases it before leaving.
        /// </summary>
        Mutex _mutex = new Mutex();

        /// <summary>
        /// Step rows, kept in the same order they are added to _ProcessPanel and addressed by fixed
        /// index everywhere. Disc layout: 0 start, 1 input, 2 output, 3 verify. USB layout: 0
        /// prepare, 1 copy, 2 verify.
        /// </summary>
        private List<ProcessEntry> _EntryList = new List<ProcessEntry>();

        /// <summary>
        /// The one wait or notice dialog the page currently holds; each completion replaces it,
        /// MediaArriveEvent closes it while dlgIsActive is true, and dlg_Closed reacts when it
        /// closes.
        /// </summary>
        WaitingForMediaForm dlgWaitForMedia = null;

        /// <summary>
        /// Builds the fixed row layout for the given media type but starts no work; the worker is
        /// launched later from UserControl_Loaded for piece 1 or from MediaArriveEvent.
        /// mediaRequirement must not be null, because its MediaType is read at once in the log
        /// line.
        /// </summary>
        public CreatingRecoveryMediaPage(String DriveLetter, RecoveryMediaRequirement mediaRequirement, int nthPiece)
        {
            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, String.Format("  CreatingRecoveryMediaPage.CreatingRecoveryMediaPage - Start"));

            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, String.Format("    [IN] DriveLetter = {0}", DriveLetter));
            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, String.Format("    [IN] mediaRequirement (MediaType = {0})", mediaRequirement.MediaType));
            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, String.Format("    [IN] nthPiece = {0}", nthPiece));

            InitializeComponent();

            //
            // Translation Processing
            //

            // Modify Chinese font-size, weight only
            if (TranslationManager.Lang == "zh-hk" ||
                TranslationManager.Lang == "zh-tw" ||
                TranslationManager.Lang == "zh-tz")
            {
                // Only for the three listed Chinese language codes, the subtitle and both buttons
                // switch font family and drop to normal weight; every other language keeps the
                // XAML styling.
                FontFamily fontJh = new FontFamily("Microsoft JhengHei");

                _Subtitle.FontFamily = fontJh;
                _HomeButton.FontFamily = fontJh;
                _CancelButton.FontFamily = fontJh;

                _Subtitle.FontWeight = FontWeights.Normal;
                _HomeButton.FontWeight = FontWeights.Normal;
                _CancelButton.FontWeight = FontWeights.Normal;
            }

            _HomeButton.Content = TranslationManager.GetString((Int32)E_LID.ID_HOME);
            _Subtitle.Text = TranslationManager.GetString((Int32)E_LID.ID_WARNING_FOR_DVD_REMOVING);

            _DriveLetter = DriveLetter;
            _NthPiece = nthPiece;
            _MediaRequirement = mediaRequirement;

            _CancelButton.Content = TranslationManager.GetString((Int32)E_LID.ID_CANCEL);

            // Maps the requirement's media type onto the tag enum, with BD becoming BLURAY. Any
            // unmapped value stays UNKNOWN and falls to the default branches below, which only
            // log.
            TagEntry.E_MEDIA_TYPE tagMediaType = TagEntry.E_MEDIA_TYPE.UNKNOWN;
            switch (mediaRequirement.MediaType)
            {
                case RecoveryMediaRequirement.MEDIA_TYPE.DVD: tagMediaType = TagEntry.E_MEDIA_TYPE.DVD; break;
                case RecoveryMediaRequirement.MEDIA_TYPE.DVD_DL: tagMediaType = TagEntry.E_MEDIA_TYPE.DVD_DL; break;
                case RecoveryMediaRequirement.MEDIA_TYPE.BD: tagMediaType = TagEntry.E_MEDIA_TYPE.BLURAY; break;
                case RecoveryMediaRequirement.MEDIA_TYPE.USB_FLASH_DRIVE: tagMediaType = TagEntry.E_MEDIA_TYPE.USB_FLASH_DRIVE; break;
            }

            // Localized media name, used in the title and in the "00" placeholder of
            // ID_DVD_IS_READY; it stays empty for UNKNOWN.
            String mediaTypeString = "";
            switch (tagMediaType)
            {
                case TagEntry.E_MEDIA_TYPE.USB_FLASH_DRIVE: mediaTypeString = TranslationManager.GetString((Int32)E_LID.ID_USB_FLASH_DRIVE); break;
                case TagEntry.E_MEDIA_TYPE.DVD: mediaTypeString = TranslationManager.GetString((Int32)E_LID.ID_DVD_DISC); break;
                case TagEntry.E_MEDIA_TYPE.DVD_DL: mediaTypeString = TranslationManager.GetString((Int32)E_LID.ID_DVD_DL_DISC); break;
                case TagEntry.E_MEDIA_TYPE.BLURAY: mediaTypeString = TranslationManager.GetString((Int32)E_LID.ID_BLU_RAY_DISC); break;
                default:
                    {
                        String msg = String.Format("CreatingRecoveryMediaPage - mediaType = {0}", _MediaRequirement.MediaType);
                        LogManager.LogMsg(LogManager.E_LEVEL.EXCEPTION, msg);
                        break;
                    }
            }


            // USB media get an empty title. Disc media get a count: nthPiece 2 with MediaCount 3
            // gives "2 of 3 " followed by the localized disc name. For UNKNOWN the title keeps its
            // XAML value.
            switch (tagMediaType)
            {
                case TagEntry.E_MEDIA_TYPE.USB_FLASH_DRIVE:
                    LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, String.Format("tagMediaType TagEntry.E_MEDIA_TYPE.USB_FLASH_DRIVE"));
                    _Title.Text = "";
                    LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, String.Format("Update Media count \"\" {0}", _Title.Text));
                    break;
                case TagEntry.E_MEDIA_TYPE.DVD:
                case TagEntry.E_MEDIA_TYPE.DVD_DL:
                case TagEntry.E_MEDIA_TYPE.BLURAY:
                    LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, String.Format("tagMediaType TagEntry.E_MEDIA_TYPE.DVD/DVD_DL/BLURAY"));
                    _Title.Text = String.Format("{0} of {1} {2}", nthPiece, _MediaRequirement.MediaCount, mediaTypeString);
                    LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, String.Format("Update Media count {0}", _Title.Text));
                    break;
            }

            switch (tagMediaType)
            {
                case TagEntry.E_MEDIA_TYPE.DVD:
                case TagEntry.E_MEDIA_TYPE.DVD_DL:
                case TagEntry.E_MEDIA_TYPE.BLURAY:
                    {
                        // Clears any XAML rows so that _ProcessPanel children and _EntryList share
                        // the same indices; MediaArriveEvent relies on this when it reads
                        // _ProcessPanel.Children[0] and [1].
                        _ProcessPanel.Children.Clear();

                        ProcessEntry procRunning = null;

                        // Piece 1 shows the start row already COMPLETED and the input row RUNNING
                        // with its bar, because Loaded starts work at once. Later pieces show the
                        // start row RUNNING with the insert-disc text, and the input row waits.
                        if (nthPiece == 1)
                        {
                            {
                                ProcessEntry entry = new ProcessEntry(ProcessEntry.E_STATUS.COMPLETED);
                                entry.Text = TranslationManager.GetString((Int32)E_LID.ID_ACTIONSTART);
                                entry._Description.Text = TranslationManager.GetString((Int32)E_LID.ID_ACTIONSTART_INFO);
                                entry._ProgressBar.Visibility = Visibility.Visible;
                                entry._Percentage.Visibility = Visibility.Visible;

                                _ProcessPanel.Children.Add(entry);
                                _EntryList.Add(entry);
                            }
                            {
                                ProcessEntry entry = new ProcessEntry(ProcessEntry.E_STATUS.RUNNING);
                                entry.Text = TranslationManager.GetString((Int32)E_LID.ID_PROCESSINPUT);
                                entry._Description.Text = TranslationManager.GetString((Int32)E_LID.ID_ACTIONSTART_INFO);
                                entry._ProgressBar.Visibility = Visibility.Visible;
                                entry._Percentage.Visibility = Visibility.Visible;

                                _ProcessPanel.Children.Add(entry);
                                _EntryList.Add(entry);

                                procRunning = entry;
                            }
                        }
                        else
                        {
                            {
                                ProcessEntry entry = new ProcessEntry(ProcessEntry.E_STATUS.RUNNING);
                                entry.Text = TranslationManager.GetString((Int32)E_LID.ID_ACTIONSTART);
                                // The "00" token in the localized template is replaced by the
                                // media name, so the text names the kind of disc to insert.
                                entry._Description.Text = TranslationManager.GetString((Int32)E_LID.ID_DVD_IS_READY).Replace("00", mediaTypeString);
                                entry._ProgressBar.Visibility = Visibility.Collapsed;
                                entry._Percentage.Visibility = Visibility.Collapsed;

                                _ProcessPanel.Children.Add(entry);
                                _EntryList.Add(entry);

                                procRunning = entry;
                            }
                            {
                                ProcessEntry entry = new ProcessEntry(ProcessEntry.E_STATUS.PENDING);
                                entry.Text = TranslationManager.GetString((Int32)E_LID.ID_PROCESSINPUT);
                                entry._Description.Text = TranslationManager.GetString((Int32)E_LID.ID_DVD_IS_READY).Replace("00", mediaTypeString);
                                entry._ProgressBar.Visibility = Visibility.Collapsed;
                                entry._Percentage.Visibility = Visibility.Collapsed;

                                _ProcessPanel.Children.Add(entry);
                                _EntryList.Add(entry);
                            }
                            
                        }
                        {
                            // The output and verify rows are added after either branch, so every
                            // disc layout has four rows; index 3 here and in the progress handler
                            // depends on this.
                            ProcessEntry entry = new ProcessEntry(ProcessEntry.E_STATUS.PENDING);
                            entry.Text = TranslationManager.GetString((Int32)E_LID.ID_PROCESSOUTPUT);
                            entry._Description.Text = "";
                            entry._ProgressBar.Visibility = Visibility.Visible;
                            entry._Percentage.Visibility = Visibility.Visible;

                            _ProcessPanel.Children.Add(entry);
                            _EntryList.Add(entry);
                        }
                        {
                            ProcessEntry entry = new ProcessEntry(ProcessEntry.E_STATUS.PENDING);
                            entry.Text = TranslationManager.GetString((Int32)E_LID.ID_VERIFY2);
                            entry._ProgressBar.Visibility = Visibility.Visible;
                            entry._Percentage.Visibility = Visibility.Visible;

                            _ProcessPanel.Children.Add(entry);
                            _EntryList.Add(entry);
                        }

                        {
                            // One ACTIVE tag for the media type; WaitForMedia later scans
                            // _TagPanel for the ACTIVE tag.
                            TagEntry entry = new TagEntry(TagEntry.ACTIVE_STATUS.ACTIVE, tagMediaType);
                            _TagPanel.Children.Add(entry);
                        }

                        // procRunning points to the row that was created RUNNING in the branch
                        // above, and its status is set again once all rows are in place; both disc
                        // branches assign it.
                        if (procRunning != null)
                            procRunning.Status = ProcessEntry.E_STATUS.RUNNING;

                        break;
                    }
                case TagEntry.E_MEDIA_TYPE.USB_FLASH_DRIVE:
                    {
                        // _EntryList is still empty at this point, so updateDescription only sets
                        // the page-level _Description text; each row gets its own description
                        // below.
                        updateDescription(TranslationManager.GetString((Int32)E_LID.ID_USB_READY_TO_BURN));
                        _ProcessPanel.Children.Clear();
                        {
                            // The USB layout has three rows: the first starts RUNNING with its own
                            // description, and the copy and verify rows wait as PENDING.
                            ProcessEntry entry = new ProcessEntry(ProcessEntry.E_STATUS.RUNNING);
                            entry.Text = TranslationManager.GetString((Int32)E_LID.ID_USBTASK5);
                            _ProcessPanel.Children.Add(entry);
                            entry._Description.Text = TranslationManager.GetString((Int32)E_LID.ID_USBDESCRIPTION5);
                            _EntryList.Add(entry);
                        }
                        {
                            ProcessEntry entry = new ProcessEntry(ProcessEntry.E_STATUS.PENDING);
                            entry.Text = TranslationManager.GetString((Int32)E_LID.ID_USBTASK2);
                            _ProcessPanel.Children.Add(entry);
                            _EntryList.Add(entry);
                        }
                        {
                            ProcessEntry entry = new ProcessEntry(ProcessEntry.E_STATUS.PENDING);
                            entry.Text = TranslationManager.GetString((Int32)E_LID.ID_VERIFY);
                            _ProcessPanel.Children.Add(entry);
                            _EntryList.Add(entry);
                        }

                        {
                            TagEntry entry = new TagEntry(TagEntry.ACTIVE_STATUS.ACTIVE, tagMediaType);
                            _TagPanel.Children.Add(entry);
                        }

                        break;
                    }
                // For unmapped media types both panels keep their XAML content and the code only
                // logs; the later index-based handlers expect one of the two layouts above.
                default:
                    {
                        String msg = String.Format("CreatingRecoveryMediaPage - mediaType = {0}", _MediaRequirement.MediaType);
                        LogManager.LogMsg(LogManager.E_LEVEL.EXCEPTION, msg);
                        break;
                    }
            }
        }

        /// <summary>
        /// Rewrites the first row's description with the insert-media text for the current media
        /// type. It returns without touching the row when the type is unmapped, and it needs
        /// _EntryList to hold at least one row.
        /// </summary>
        private void InvalidMediaArrival()
        {
            TagEntry.E_MEDIA_TYPE tagMediaType = TagEntry.E_MEDIA_TYPE.UNKNOWN;
            switch (_MediaRequirement.MediaType)
            {
                case RecoveryMediaRequirement.MEDIA_TYPE.USB_FLASH_DRIVE: tagMediaType = TagEntry.E_MEDIA_TYPE.USB_FLASH_DRIVE; break;
                case RecoveryMediaRequirement.MEDIA_TYPE.DVD: tagMediaType = TagEntry.E_MEDIA_TYPE.DVD; break;
                case RecoveryMediaRequirement.MEDIA_TYPE.DVD_DL: tagMediaType = TagEntry.E_MEDIA_TYPE.DVD_DL; break;
                case RecoveryMediaRequirement.MEDIA_TYPE.BD: tagMediaType = TagEntry.E_MEDIA_TYPE.BLURAY; break;
            }

            String mediaTypeString = "";
            switch (tagMediaType)
            {
                case TagEntry.E_MEDIA_TYPE.USB_FLASH_DRIVE: mediaTypeString = TranslationManager.GetString((Int32)E_LID.ID_USB_FLASH_DRIVE); break;
                case TagEntry.E_MEDIA_TYPE.DVD: mediaTypeString = TranslationManager.GetString((Int32)E_LID.ID_DVD_DISC); break;
                case TagEntry.E_MEDIA_TYPE.DVD_DL: mediaTypeString = TranslationManager.GetString((Int32)E_LID.ID_DVD_DL_DISC); break;
                case TagEntry.E_MEDIA_TYPE.BLURAY: mediaTypeString = TranslationManager.GetString((Int32)E_LID.ID_BLU_RAY_DISC); break;
                default:
                    {
                        String msg = String.Format("InvalidMediaArrival - _MediaType = {0}", _MediaRequirement.MediaType);
                        LogManager.LogMsg(LogManager.E_LEVEL.EXCEPTION, msg);
                        return;
                    }
            }


            {
                String str = TranslationManager.GetString((Int32)E_LID.ID_DVD_IS_READY).Replace("00", mediaTypeString);
                _EntryList[0]._Description.Text = str;
            }
        }

        /// <summary>
        /// Disables the button first so that repeated clicks cannot post the home event twice; when
        /// nothing is subscribed, the button stays disabled and nothing else happens.
        /// </summary>
        private void _HomeButton_Click(object sender, RoutedEventArgs e)
        {
            //Disable Clicking until the machine has registered the user's click on the button.
            _HomeButton.IsEnabled = false;

            if (HomeButtonEvent != null)
            {
                // Posted rather than called, so navigation runs after this click handler finishes;
                // sleep blocking is lifted right after the post.
                Dispatcher.BeginInvoke(HomeButtonEvent, null, null);

                LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, String.Format("_HomeButton_Click:PowerManager.DisableSleep(false) enable S3/S4"));
                PowerManager.DisableSleep(false);
            }
        }

        /// <summary>
        /// Unlike Home, this button is not disabled here; Loaded (for piece 1) and
        /// worker_RunWorkerCompleted collapse and disable it while work runs.
        /// </summary>
        private void _CancelButton_Click(object sender, RoutedEventArgs e)
        {
            if (CancelButtonEvent != null)
            {
                Dispatcher.BeginInvoke(CancelButtonEvent, null, null);

                LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, String.Format("_CancelButton_Click:PowerManager.DisableSleep(false) enable S3/S4"));
                PowerManager.DisableSleep(false);

            }
        }

        /// <summary>
        /// Shows a percentage on every RUNNING row and collapses the percentage, bar and
        /// description of all other rows, so each call also hides the details of finished and
        /// pending rows. Negative values are ignored. For 42.7 the bar gets 42.7, and the
        /// ID_PERCENTAGE template has "00" replaced by "42" because the cast truncates.
        /// </summary>
        private void UpdatePercentage(double percentage)
        {
            if (percentage < 0)
                return;

            for (int i = 0; i < _EntryList.Count; i++)
            {
                if (_EntryList[i].Status == ProcessEntry.E_STATUS.RUNNING)
                {
                    _EntryList[i]._Description.Visibility = Visibility.Visible;

                    _EntryList[i]._Percentage.Text = TranslationManager.GetString((Int32)E_LID.ID_PERCENTAGE).Replace("00", ((int)percentage).ToString());
                    // UpdateLayout and InvalidateVisual force a layout pass and request a redraw
                    // right away instead of waiting for the dispatcher's normal layout cycle.
                    _EntryList[i]._Percentage.UpdateLayout();
                    _EntryList[i]._Percentage.InvalidateVisual();
                    _EntryList[i]._ProgressBar.Value = percentage;
                    _EntryList[i]._ProgressBar.UpdateLayout();
                    _EntryList[i]._ProgressBar.InvalidateVisual();
                }
                else
                {
                    _EntryList[i]._Percentage.Visibility = Visibility.Collapsed;
                    _EntryList[i]._ProgressBar.Visibility = Visibility.Collapsed;
                    _EntryList[i]._Description.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Runs when the page loads. UpdatePercentage(0) first tidies the rows so that only the
        /// RUNNING row shows a zero bar. Work starts here only for piece 1; on this page, later
        /// pieces are started from MediaArriveEvent.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            UpdatePercentage(0);

            if (_NthPiece != 1)
            {
                return;
            }

            // Same media-type mapping as the constructor; the disc and USB branches below differ
            // only in the DoWork handler and its argument.
            TagEntry.E_MEDIA_TYPE tagMediaType = TagEntry.E_MEDIA_TYPE.UNKNOWN;
            switch (_MediaRequirement.MediaType)
            {
                case RecoveryMediaRequirement.MEDIA_TYPE.USB_FLASH_DRIVE: tagMediaType = TagEntry.E_MEDIA_TYPE.USB_FLASH_DRIVE; break;
                case RecoveryMediaRequirement.MEDIA_TYPE.DVD: tagMediaType = TagEntry.E_MEDIA_TYPE.DVD; break;
                case RecoveryMediaRequirement.MEDIA_TYPE.DVD_DL: tagMediaType = TagEntry.E_MEDIA_TYPE.DVD_DL; break;
                case RecoveryMediaRequirement.MEDIA_TYPE.BD: tagMediaType = TagEntry.E_MEDIA_TYPE.BLURAY; break;
            }

            switch (tagMediaType)
            {
                case TagEntry.E_MEDIA_TYPE.USB_FLASH_DRIVE:
                    {
                        // Both buttons are unusable during the run: Cancel is hidden, and Home is
                        // shown but disabled until worker_RunWorkerCompleted enables it.
                        _CancelButton.Visibility = Visibility.Collapsed;
                        _CancelButton.IsEnabled = false;

                        _HomeButton.Visibility = Visibility.Visible;
                        _HomeButton.IsEnabled = false;

                        _EntryList[0].Status = ProcessEntry.E_STATUS.RUNNING;

                        Status = E_Status.BUSY;
                        // A new BackgroundWorker for each run. ProgressChanged and
                        // RunWorkerCompleted are raised through the synchronization context that
                        // was current when RunWorkerAsync was called, here the dispatcher's, so
                        // the handlers can touch the controls.
                        BackgroundWorker worker = new BackgroundWorker();

                        worker.ProgressChanged += new ProgressChangedEventHandler(worker_ProgressChanged);
                        worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
                        worker.DoWork += new DoWorkEventHandler(Director.Worker_CreateRecoveryFlashDrive);

                        worker.WorkerReportsProgress = true;
                        LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, String.Format("PowerManager.DisableSleep(true) S3/S4"));
                        PowerManager.DisableSleep(true);
                        // The USB worker receives only the drive letter as its argument.
                        worker.RunWorkerAsync(_DriveLetter);

                        break;
                    }
                case TagEntry.E_MEDIA_TYPE.DVD:
                case TagEntry.E_MEDIA_TYPE.DVD_DL:
                case TagEntry.E_MEDIA_TYPE.BLURAY:
                    {
                        _CancelButton.Visibility = Visibility.Collapsed;
                        _CancelButton.IsEnabled = false;

                        _HomeButton.Visibility = Visibility.Visible;
                        _HomeButton.IsEnabled = false;

                        Status = E_Status.BUSY;
                        BackgroundWorker worker = new BackgroundWorker();

                        worker.ProgressChanged += new ProgressChangedEventHandler(worker_ProgressChanged);
                        worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
                        worker.DoWork += new DoWorkEventHandler(Director.Worker_CreateRecoveryDisk_PreSplit);

                        worker.WorkerReportsProgress = true;

                        // Positional argument list for the disc DoWork handler, in the order piece
                        // number, requirement, drive letter; MediaArriveEvent builds the same list
                        // in the same order.
                        List<object> list = new List<object>();
                        list.Add(_NthPiece);
                        list.Add(_MediaRequirement);
                        list.Add(_DriveLetter);

                        LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, String.Format("PowerManager.DisableSleep(true) S3/S4"));
                        // Sleep blocking is turned on before RunWorkerAsync, so it is in place
                        // before work begins; worker_RunWorkerCompleted pairs it with
                        // DisableSleep(false).
                        PowerManager.DisableSleep(true);

                        worker.RunWorkerAsync(list);

                        break;
                    }
                // For unknown media the code only logs: Status keeps its value and no worker
                // starts.
                default:
                    {
                        String msg = String.Format("UserControl_Loaded - _MediaType = {0}", _MediaRequirement.MediaType);
                        LogManager.LogMsg(LogManager.E_LEVEL.EXCEPTION, msg);
                        break;
                    }
            }
        }

        /// <summary>
        /// Runs after each burn or flash worker ends. Buttons and Status are reset first, so even a
        /// null event leaves Home usable; sleep blocking is lifted only when e is not null.
        /// e.Result is converted to an int and compared with Director.E_REPORT.SUCCESS, and any
        /// other value counts as failure.
        /// </summary>
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, String.Format("--- start ---"));

            _CancelButton.Visibility = Visibility.Collapsed;
            _CancelButton.IsEnabled = false;

            _HomeButton.Visibility = Visibility.Visible;
            _HomeButton.IsEnabled = true;

            Status = E_Status.IDLE;

            if (e == null)
                return;

            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, String.Format(" PowerManager.DisableSleep(false) enable S3/S4"));
            PowerManager.DisableSleep(false);

            // Convert.ToInt32 accepts whatever boxed enum or number the worker stored as Result; a
            // null Result converts to 0.
            int result = Convert.ToInt32(e.Result);
            if (result == Convert.ToInt32(Director.E_REPORT.SUCCESS))
            {
                switch (_MediaRequirement.MediaType)
                {
                    // USB success marks all three rows done and shows a notice dialog. Home stays
                    // disabled until dlg_Closed either enables it again or posts the home event.
                    case RecoveryMediaRequirement.MEDIA_TYPE.USB_FLASH_DRIVE:
                        {
                            // update result status
                            _EntryList[0].Status = ProcessEntry.E_STATUS.COMPLETED;
                            _EntryList[1].Status = ProcessEntry.E_STATUS.COMPLETED;
                            _EntryList[2].Status = ProcessEntry.E_STATUS.COMPLETED;

                            // it means creating recovery media skin
                            // alert to insert skin-removable flash drive ---accept --> home
                            dlgWaitForMedia = new WaitingForMediaForm();
                            dlgWaitForMedia.strDisplayString = TranslationManager.GetString((Int32)E_LID.ID_WARNING_FOR_SKIN_REMOVABLE_FLASH_DRIVE);

                            dlgWaitForMedia.strOKButton = TranslationManager.GetString((Int32)E_LID.ID_OK);

                            dlgWaitForMedia.Show();

                            dlgWaitForMedia.dlgIsActive = true;

                            dlgWaitForMedia.Closed += new EventHandler(dlg_Closed);

                            _HomeButton.IsEnabled = false;

                            break;
                        }
                    case RecoveryMediaRequirement.MEDIA_TYPE.DVD:
                    case RecoveryMediaRequirement.MEDIA_TYPE.DVD_DL:
                    case RecoveryMediaRequirement.MEDIA_TYPE.BD:
                        {
                            // update result status
                            _EntryList[0].Status = ProcessEntry.E_STATUS.COMPLETED;
                            // Disc success marks all four rows done before deciding whether
                            // another piece is needed.
                            _EntryList[1].Status = ProcessEntry.E_STATUS.COMPLETED;
                            _EntryList[2].Status = ProcessEntry.E_STATUS.COMPLETED;
                            _EntryList[3].Status = ProcessEntry.E_STATUS.COMPLETED;

                            // skip this for the last DVD image.
                            // to ask what NEXT step we should take.
                            StringBuilder builder = new StringBuilder();
                            // ID_COMPLETE_DVD carries two tokens: "00" becomes the piece number
                            // and "01" the total. Piece 1 of 3 fills in 1 and 3.
                            builder.AppendFormat("{0}", TranslationManager.GetString((Int32)E_LID.ID_COMPLETE_DVD));
                            builder.Replace("00", _NthPiece.ToString());
                            builder.Replace("01", _MediaRequirement.MediaCount.ToString());

                            // More pieces remain while MediaCount exceeds _NthPiece, as in 1 < 3.
                            // For the last piece, such as 3 of 3, control skips to the final
                            // notice below.
                            if (_MediaRequirement.MediaCount > _NthPiece)
                            {
                                builder.AppendFormat("{0}{1}", TranslationManager.GetString((Int32)E_LID.ID_NEXT_DVD_MEDIA), Environment.NewLine);
                                builder.AppendFormat("{0}{1}", TranslationManager.GetString((Int32)E_LID.ID_ACTIONINSERTHELPT), Environment.NewLine);

                                // Removes any " 00" token still left in the assembled text, since
                                // this message supplies no value for it.
                                builder.Replace(" 00", "");

                                dlgWaitForMedia = new WaitingForMediaForm();
                                dlgWaitForMedia.strDisplayString = builder.ToString();

                                dlgWaitForMedia.strOKButton = TranslationManager.GetString((Int32)E_LID.ID_BTN_OK);

                                dlgWaitForMedia.Show();

                                dlgWaitForMedia.dlgIsActive = true;

                                dlgWaitForMedia.Closed += new EventHandler(dlg_Closed);

                                // Home stays disabled while the dialog is up; MediaArriveEvent or
                                // dlg_Closed enables it again.
                                _HomeButton.IsEnabled = false;

                                // Posted so that the tag advance runs after this handler;
                                // WaitForMedia moves the ACTIVE tag forward and resets the rows
                                // for the next disc.
                                Dispatcher.BeginInvoke(new EventHandler(WaitForMedia), null, null);

                                String Media = "";

                                switch (_MediaRequirement.MediaType)
                                {
                                    case RecoveryMediaRequirement.MEDIA_TYPE.USB_FLASH_DRIVE: Media = TranslationManager.GetString((Int32)E_LID.ID_USB_FLASH_DRIVE); break;
                                    case RecoveryMediaRequirement.MEDIA_TYPE.DVD: Media = TranslationManager.GetString((Int32)E_LID.ID_DVD_DISC); break;
                                    case RecoveryMediaRequirement.MEDIA_TYPE.DVD_DL: Media = TranslationManager.GetString((Int32)E_LID.ID_DVD_DL_DISC); break;
                                    case RecoveryMediaRequirement.MEDIA_TYPE.BD: Media = TranslationManager.GetString((Int32)E_LID.ID_BLU_RAY_DISC); break;
                                }

                                // Resets the rows for the next disc: row 0 shows the insert-disc
                                // text and is RUNNING, and the other three are PENDING with their
                                // details hidden. This matches the later-piece layout the
                                // constructor builds.
                                String str = TranslationManager.GetString((Int32)E_LID.ID_DVD_IS_READY).Replace("00", Media);
                                _EntryList[0]._Description.Text = str;
                                _EntryList[0]._Description.Visibility = Visibility.Visible;

                                _EntryList[2]._Description.Visibility = Visibility.Collapsed;
                                _EntryList[2]._Percentage.Visibility = Visibility.Collapsed;
                                _EntryList[2]._ProgressBar.Visibility = Visibility.Collapsed;

                                _EntryList[3]._Description.Visibility = Visibility.Collapsed;
                                _EntryList[3]._Percentage.Visibility = Visibility.Collapsed;
                                _EntryList[3]._ProgressBar.Visibility = Visibility.Collapsed;

                                _EntryList[0].Status = ProcessEntry.E_STATUS.RUNNING;
                                _EntryList[1].Status = ProcessEntry.E_STATUS.PENDING;
                                _EntryList[2].Status = ProcessEntry.E_STATUS.PENDING;
                                _EntryList[3].Status = ProcessEntry.E_STATUS.PENDING;

                                // Detector worker with no argument and no progress handler; its
                                // result goes to InsertedMediaDetector_RunWorkerCompleted, which
                                // decides whether a usable disc arrived.
                                BackgroundWorker worker = new BackgroundWorker();
                                worker.DoWork += new DoWorkEventHandler(Director.Worker_DetectInsertedMedia);
                                worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(InsertedMediaDetector_RunWorkerCompleted);
                                worker.WorkerReportsProgress = true;

                                LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, String.Format(" Worker_DetectInsertedMedia"));

                                worker.RunWorkerAsync();

                                // This break leaves the switch, so the last-piece notice below
                                // runs only when no more pieces remain.
                                break;
                            }

                            // It means creating recovery media skin
                            // So, alert to insert skin-removable disc --- > accept --> home
                            builder.AppendFormat("\r\n\r\n{0}", TranslationManager.GetString((Int32)E_LID.ID_WARNING_FOR_SKIN_REMOVABLE_CD));

                            // Last piece: the completion text gets a blank line and the removal
                            // notice appended, and the dialog is the only way forward; dlg_Closed
                            // then enables Home or posts the home event.
                            dlgWaitForMedia = new WaitingForMediaForm();
                            dlgWaitForMedia.strDisplayString = builder.ToString();

                            dlgWaitForMedia.strOKButton = TranslationManager.GetString((Int32)E_LID.ID_OK);

                            dlgWaitForMedia.Show();

                            dlgWaitForMedia.dlgIsActive = true;

                            dlgWaitForMedia.Closed += new EventHandler(dlg_Closed);

                            _HomeButton.IsEnabled = false;

                            break;
                        }
                }
            }
            else
            {
                String message;
                // Verification failures get their own message; every other code that is not
                // SUCCESS shares the generic failure text.
                if (result == Convert.ToInt32(Director.E_REPORT.FAIL_VERIFYING))
                    message = TranslationManager.GetString((Int32)E_LID.ID_FAILVERIFYING);
                else
                    message = TranslationManager.GetString((Int32)E_LID.ID_FAILCREATERECOVERYMEDIA);

                // The box offers only OK, so dismissing it with OK leads back to Home when a home
                // handler is subscribed.
                if (MessageBox.Show(Application.Current.MainWindow, message, Application.Current.MainWindow.Title, MessageBoxButton.OK) == MessageBoxResult.OK)
                {
                    if (HomeButtonEvent != null)
                        Dispatcher.BeginInvoke(HomeButtonEvent, null, null);
                }
            }

            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, String.Format("--- end ---"));
        }

        /// <summary>
        /// Handles the detector's result, which must be a List&lt;object&gt; of matches. Exactly
        /// one match leads to the next burn, and zero or several matches fall to the waiting path.
        /// The single-match path always advances _NthPiece, for example from 1 to 2; the waiting
        /// path advances it only when WaitForDiscEvent has a subscriber.
        /// </summary>
        private void InsertedMediaDetector_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, String.Format("--- start ---"));

            List<object> matchedMediaList = (List<object>)e.Result;

            if (matchedMediaList.Count == 1)
            {
                LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, String.Format("matchMediaList.Count == 1"));

                _NthPiece++;

                // Each match is itself a positional List<object> of drive letter, DriveType and
                // DISC_TYPE, which MediaArriveEvent reads in that order. It is passed as the first
                // BeginInvoke argument, so it arrives as obj.
                List<object> list = (List<object>)matchedMediaList[0];
                Dispatcher.BeginInvoke(new EventHandler(MediaArriveEvent), list, null);
            }
            else
            {

                LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, String.Format("matchMediaList.Count != 1"));

                // With no WaitForDiscEvent subscriber nothing further happens, and _NthPiece keeps
                // its value.
                if (this.WaitForDiscEvent != null)
                {
                    Thread.Sleep(1000);

                    _NthPiece++;

                    LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, String.Format("BeginInvoke this.WaitForDiscEvent"));
                    Dispatcher.BeginInvoke(this.WaitForDiscEvent, null, null);
                    LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, String.Format("End this.WaitForDiscEvent"));
                }
            }

            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, String.Format("--- end ---"));
        }

        /// <summary>
        /// Starts the burn of the current piece on the drive where media arrived. obj must be the
        /// three-item list described above, and arg is not read. The method closes the wait dialog
        /// if it is still active, marks row 0 done and row 1 running, refreshes the title for the
        /// piece number, and launches the same disc worker as Loaded. Callers must advance
        /// _NthPiece first.
        /// </summary>
        public void MediaArriveEvent(object obj, EventArgs arg)
        {
            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, String.Format("--- enter ---"));

            List<object> result = (List<object>)obj;

            // Closing the dialog is wrapped so that a failure there is only logged and the burn
            // still starts.
            try
            {
                if (dlgWaitForMedia != null)
                {
                    if (dlgWaitForMedia.dlgIsActive)
                    {
                        LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, String.Format("dlgWaitForMedia.dlgIsActive is true"));

                        dlgWaitForMedia.Close();
                        dlgWaitForMedia.dlgIsActive = false;
                        // Home is enabled here only briefly; it is disabled again below before the
                        // worker starts.
                        _HomeButton.IsEnabled = true;
                    }
                    else
                    {
                        LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, String.Format("dlgWaitForMedia.dlgIsActive is false"));
                    }
                }
                else
                {
                    LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, String.Format("dlgWaitForMedia is null"));
                }
            }
            catch
            {
                LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, String.Format("dlgWaitForMedia error"));
            }

            int pos = 0;

            // pos walks the positional list, so the reading order must match the order the list
            // was built in.
            String driveLetter = (String)result[pos++];
            DriveType driveType = (DriveType)result[pos++];
            DISC_TYPE discType = (DISC_TYPE)result[pos++];

            // Stored so the page keeps the new drive; the worker itself gets the same driveLetter
            // through the list below.
            _DriveLetter = driveLetter;

            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, String.Format("driveLetter={0}", driveLetter));
            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, String.Format("driveType={0}", driveType));
            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, String.Format("discType={0}", discType));

            // Reads rows from _ProcessPanel rather than _EntryList; the constructor keeps both in
            // the same order, so these are rows 0 and 1. The as-cast yields null for a child that
            // is not a ProcessEntry.
            ProcessEntry entry = _ProcessPanel.Children[0] as ProcessEntry;
            entry.Status = ProcessEntry.E_STATUS.COMPLETED;

            entry = _ProcessPanel.Children[1] as ProcessEntry;
            entry.Status = ProcessEntry.E_STATUS.RUNNING;

            _HomeButton.IsEnabled = false;

            BackgroundWorker worker = new BackgroundWorker();
            worker.ProgressChanged += new ProgressChangedEventHandler(worker_ProgressChanged);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
            worker.DoWork += new DoWorkEventHandler(Director.Worker_CreateRecoveryDisk_PreSplit);

            worker.WorkerReportsProgress = true;

            Status = E_Status.BUSY;

            List<object> list = new List<object>();
            list.Add(_NthPiece);
            list.Add(_MediaRequirement);
            list.Add(driveLetter);

            // The media-type mapping is repeated so the title can use the already incremented
            // _NthPiece, which gives "2 of 3 " plus the disc name for the second of three discs.
            TagEntry.E_MEDIA_TYPE tagMediaType = TagEntry.E_MEDIA_TYPE.UNKNOWN;
            switch (_MediaRequirement.MediaType)
            {
                case RecoveryMediaRequirement.MEDIA_TYPE.DVD: tagMediaType = TagEntry.E_MEDIA_TYPE.DVD; break;
                case RecoveryMediaRequirement.MEDIA_TYPE.DVD_DL: tagMediaType = TagEntry.E_MEDIA_TYPE.DVD_DL; break;
                case RecoveryMediaRequirement.MEDIA_TYPE.BD: tagMediaType = TagEntry.E_MEDIA_TYPE.BLURAY; break;
                case RecoveryMediaRequirement.MEDIA_TYPE.USB_FLASH_DRIVE: tagMediaType = TagEntry.E_MEDIA_TYPE.USB_FLASH_DRIVE; break;
            }



            String mediaTypeString = "";
            switch (tagMediaType)
            {
                case TagEntry.E_MEDIA_TYPE.USB_FLASH_DRIVE: mediaTypeString = TranslationManager.GetString((Int32)E_LID.ID_USB_FLASH_DRIVE); _Title.Text = ""; LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, String.Format("Update Media Count for Flash drive. (\"\")")); break;
                case TagEntry.E_MEDIA_TYPE.DVD: mediaTypeString = TranslationManager.GetString((Int32)E_LID.ID_DVD_DISC); _Title.Text = String.Format("{0} of {1} {2}", _NthPiece, _MediaRequirement.MediaCount, mediaTypeString); LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, String.Format("Update Media Count {0} of {1} {2}", _NthPiece, _MediaRequirement.MediaCount, mediaTypeString)); break;
                case TagEntry.E_MEDIA_TYPE.DVD_DL: mediaTypeString = TranslationManager.GetString((Int32)E_LID.ID_DVD_DL_DISC); _Title.Text = String.Format("{0} of {1} {2}", _NthPiece, _MediaRequirement.MediaCount, mediaTypeString); LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, String.Format("Update Media Count {0} of {1} {2}", _NthPiece, _MediaRequirement.MediaCount, mediaTypeString)); break;
                case TagEntry.E_MEDIA_TYPE.BLURAY: mediaTypeString = TranslationManager.GetString((Int32)E_LID.ID_BLU_RAY_DISC); _Title.Text = String.Format("{0} of {1} {2}", _NthPiece, _MediaRequirement.MediaCount, mediaTypeString); LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, String.Format("Update Media Count {0} of {1} {2}", _NthPiece, _MediaRequirement.MediaCount, mediaTypeString)); break;
                default:
                    {
                        String msg = String.Format("CreatingRecoveryMediaPage - mediaType = {0}", _MediaRequirement.MediaType);
                        LogManager.LogMsg(LogManager.E_LEVEL.EXCEPTION, msg);
                        break;
                    }
            }

            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, String.Format("PowerManager.DisableSleep(true) S3/S4"));
            // As in Loaded, sleep blocking is turned on just before the worker starts, and
            // worker_RunWorkerCompleted turns it off.
            PowerManager.DisableSleep(true);

            _HomeButton.IsEnabled = false;
            worker.RunWorkerAsync(list);
        }

        /// <summary>
        /// Moves the ACTIVE marker to the next tag and resets the rows for a new disc. If the
        /// active tag is already the last one, it returns without touching the rows: with one tag
        /// active at index 0, Count - 1 is 0, so it returns at once. If no tag is ACTIVE, idxActive
        /// stays -1 and index 0 becomes active, unless the panel is empty. Every child must be a
        /// TagEntry, and the four-row disc layout is expected.
        /// </summary>
        public void WaitForMedia(object obj, EventArgs args)
        {
            int idxActive = -1;
            for (int i = 0; i < _TagPanel.Children.Count; i++)
            {
                TagEntry tag = _TagPanel.Children[i] as TagEntry;
                if (tag.ActiveStatus == TagEntry.ACTIVE_STATUS.ACTIVE)
                {
                    idxActive = i;
                    break;
                }
            }

            if (idxActive == _TagPanel.Children.Count - 1)
            {
                return;
            }

            for (int i = 0; i < _TagPanel.Children.Count; i++)
            {
                TagEntry tag = _TagPanel.Children[i] as TagEntry;

                if (i == idxActive + 1)
                {
                    tag.ActiveStatus = TagEntry.ACTIVE_STATUS.ACTIVE;
                }
                else
                {
                    tag.ActiveStatus = TagEntry.ACTIVE_STATUS.INACTIVE;
                }
            }

            {
                // Same localized media name as elsewhere, filled into the "00" token of the
                // insert-media text for row 0.
                String mediaTypeString = "";

                switch (_MediaRequirement.MediaType)
                {
                    case RecoveryMediaRequirement.MEDIA_TYPE.DVD: mediaTypeString = TranslationManager.GetString((Int32)E_LID.ID_DVD_DISC); break;
                    case RecoveryMediaRequirement.MEDIA_TYPE.DVD_DL: mediaTypeString = TranslationManager.GetString((Int32)E_LID.ID_DVD_DL_DISC); break;
                    case RecoveryMediaRequirement.MEDIA_TYPE.BD: mediaTypeString = TranslationManager.GetString((Int32)E_LID.ID_BLU_RAY_DISC); break;
                    case RecoveryMediaRequirement.MEDIA_TYPE.USB_FLASH_DRIVE: mediaTypeString = TranslationManager.GetString((Int32)E_LID.ID_USB_FLASH_DRIVE); break;
                }

                _EntryList[0]._Description.Text = TranslationManager.GetString((Int32)E_LID.ID_DVD_IS_READY).Replace("00", mediaTypeString);
                _EntryList[0].Status = ProcessEntry.E_STATUS.RUNNING;
                _EntryList[1].Status = ProcessEntry.E_STATUS.PENDING;
                _EntryList[2].Status = ProcessEntry.E_STATUS.PENDING;
                _EntryList[3].Status = ProcessEntry.E_STATUS.PENDING;
                _EntryList[0]._Percentage.Visibility = Visibility.Collapsed;
                _EntryList[0]._ProgressBar.Visibility = Visibility.Collapsed;
                _EntryList[0]._Description.Visibility = Visibility.Visible;
                // With row 0 the only RUNNING row, UpdatePercentage(0) sets its percentage text
                // and bar value while both stay collapsed, and it collapses the details of the
                // pending rows.
                UpdatePercentage(0);

            }
        }

        /// <summary>
        /// Sets the page-wide description, then copies the same text into each RUNNING row. It
        /// returns at the first RUNNING row whose text already matches, so no later rows are
        /// visited. With no rows, only the page text changes.
        /// </summary>
        private void updateDescription(String desc)
        {
            _Description.Text = desc;
            for (int i = 0; i < _EntryList.Count; i++)
            {
                if (_EntryList[i].Status == ProcessEntry.E_STATUS.RUNNING)
                {
                    if (_EntryList[i]._Description.Text == desc)
                        return;
                    _EntryList[i]._Description.Text = desc;
                }
            }
        }

        /// <summary>
        /// Turns each progress report into row states. A report arrives as a ProgressInfo or as a
        /// BurnStatus, which is converted to a BURN_DISC ProgressInfo. Reports with null args, a
        /// null UserState or HasError are dropped. Each stage sets its rows by fixed index, so the
        /// USB stages expect three rows and the burn stage expects four.
        /// </summary>
        private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {            
            // Every progress report keeps Home disabled until worker_RunWorkerCompleted enables it
            // again.
            _HomeButton.IsEnabled = false;

            _mutex.WaitOne();
           

            if (e == null)
            {
                LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, "e = null");
                _mutex.ReleaseMutex();
                return;
            }
            else if (e.UserState == null)
            {
                _mutex.ReleaseMutex();
                return;
            }
            
            ProgressInfo progress = null;
            if (e.UserState is ProgressInfo)
            {
                progress = e.UserState as ProgressInfo;


            }
            else if (e.UserState is BurnStatus)
            {
                BurnStatus status = (BurnStatus)e.UserState;
                progress = new ProgressInfo(PROGRESS_STAGE.BURN_DISC);

                // Only FORMATTING passes the worker's percentage through. WRITING reports as 100,
                // and any other action leaves Percentage at the value a new ProgressInfo starts
                // with.
                if (status.currentAction == BURN_ACTION.FORMATTING)
                {
                    progress.Percentage = e.ProgressPercentage;
                }
                else if (status.currentAction == BURN_ACTION.WRITING)
                {
                    progress.Percentage = 100;
                }
            }

           

            // Error reports change no rows; the failure is shown later by
            // worker_RunWorkerCompleted, based on the worker's result.
            if (progress.HasError)
            {
                _mutex.ReleaseMutex();
                return;
            }

            try
            {
                // In each case UpdatePercentage runs before the status changes, so it writes to
                // the row that was RUNNING when the report arrived; on the first report of a new
                // stage, that is still the previous step's row.
                switch (progress.Stage)
                {
                    case PROGRESS_STAGE.CREATE_ACTIVE_PARTITION:
                        UpdatePercentage(progress.Percentage);

                        updateDescription(TranslationManager.GetString((Int32)E_LID.ID_USB_READY_TO_BURN));
                        _EntryList[0].Status = ProcessEntry.E_STATUS.RUNNING;
                        _EntryList[1].Status = ProcessEntry.E_STATUS.PENDING;
                        _EntryList[2].Status = ProcessEntry.E_STATUS.PENDING;

                        // At 100 it pauses for 100 ms, then resets the RUNNING row's percentage to
                        // 0 before the copy stage takes over.
                        if (progress.Percentage == 100)
                        {
                            Thread.Sleep(100);
                            UpdatePercentage(0);
                        }

                        break;
                    // Copy stage of the USB layout: row 1's bar is made visible and row 1 becomes
                    // RUNNING.
                    case PROGRESS_STAGE.COPY_FILE:
                        _EntryList[1]._Percentage.Visibility = Visibility.Visible;
                        _EntryList[1]._ProgressBar.Visibility = Visibility.Visible;
                        UpdatePercentage(progress.Percentage);

                        updateDescription(TranslationManager.GetString((Int32)E_LID.ID_USB_INPROGRESS));
                        _EntryList[0].Status = ProcessEntry.E_STATUS.COMPLETED;
                        _EntryList[1].Status = ProcessEntry.E_STATUS.RUNNING;
                        _EntryList[2].Status = ProcessEntry.E_STATUS.PENDING;

                        break;
                    case PROGRESS_STAGE.VERIFY_FILE:
                        UpdatePercentage(progress.Percentage);
                        TagEntry.E_MEDIA_TYPE tagMediaType = TagEntry.E_MEDIA_TYPE.UNKNOWN;
                        switch (_MediaRequirement.MediaType)
                        {
                            case RecoveryMediaRequirement.MEDIA_TYPE.USB_FLASH_DRIVE: tagMediaType = TagEntry.E_MEDIA_TYPE.USB_FLASH_DRIVE; break;
                            case RecoveryMediaRequirement.MEDIA_TYPE.DVD: tagMediaType = TagEntry.E_MEDIA_TYPE.DVD; break;
                            case RecoveryMediaRequirement.MEDIA_TYPE.DVD_DL: tagMediaType = TagEntry.E_MEDIA_TYPE.DVD_DL; break;
                            case RecoveryMediaRequirement.MEDIA_TYPE.BD: tagMediaType = TagEntry.E_MEDIA_TYPE.BLURAY; break;
                        }
                        // Verification differs by layout. USB moves RUNNING to row 2. Discs move
                        // it to row 3 and hide row 2's details, and a report of exactly 100 only
                        // marks row 3 COMPLETED. An unmapped media type throws
                        // NotSupportedException, which the catch below logs.
                        switch (tagMediaType)
                        {
                            case TagEntry.E_MEDIA_TYPE.USB_FLASH_DRIVE:
                                updateDescription(TranslationManager.GetString((Int32)E_LID.ID_VERIFYDESC));
                                _EntryList[1]._Percentage.Visibility = Visibility.Collapsed;
                                _EntryList[1]._ProgressBar.Visibility = Visibility.Collapsed;
                                _EntryList[1]._Description.Visibility = Visibility.Collapsed;
                                _EntryList[2]._Percentage.Visibility = Visibility.Visible;
                                _EntryList[2]._ProgressBar.Visibility = Visibility.Visible;
                                _EntryList[0].Status = ProcessEntry.E_STATUS.COMPLETED;
                                _EntryList[1].Status = ProcessEntry.E_STATUS.COMPLETED;
                                _EntryList[2].Status = ProcessEntry.E_STATUS.RUNNING;
                                break;
                            case TagEntry.E_MEDIA_TYPE.DVD:
                            case TagEntry.E_MEDIA_TYPE.DVD_DL:
                            case TagEntry.E_MEDIA_TYPE.BLURAY:
                                updateDescription(TranslationManager.GetString((Int32)E_LID.ID_VERIFYDESC2));
                                if (progress.Percentage == 100)
                                {
                                    _EntryList[3].Status = ProcessEntry.E_STATUS.COMPLETED;
                                }
                                else
                                {
                                    _EntryList[2]._Description.Visibility = Visibility.Collapsed;
                                    _EntryList[2]._Percentage.Visibility = Visibility.Collapsed;
                                    _EntryList[2]._ProgressBar.Visibility = Visibility.Collapsed;
                                    _EntryList[3]._Percentage.Visibility = Visibility.Visible;
                                    _EntryList[3]._ProgressBar.Visibility = Visibility.Visible;
                                    _EntryList[0].Status = ProcessEntry.E_STATUS.COMPLETED;
                                    _EntryList[1].Status = ProcessEntry.E_STATUS.COMPLETED;
                                    _EntryList[2].Status = ProcessEntry.E_STATUS.COMPLETED;
                                    _EntryList[3].Status = ProcessEntry.E_STATUS.RUNNING;
                                }
                                break;
                            default:
                                throw new NotSupportedException();
                        }

                        break;
                    // Marks the three USB rows complete and does not touch a fourth row.
                    case PROGRESS_STAGE.REMOVE_DRIVE_LETTER:
                        _EntryList[0].Status = ProcessEntry.E_STATUS.COMPLETED;
                        _EntryList[1].Status = ProcessEntry.E_STATUS.COMPLETED;
                        _EntryList[2].Status = ProcessEntry.E_STATUS.COMPLETED;
                        break;
                    case PROGRESS_STAGE.SPLIT_FILE:
                        updateDescription(TranslationManager.GetString((Int32)E_LID.ID_ACTIONSTART_INFO));

                        _EntryList[1]._Percentage.Visibility = Visibility.Visible;
                        _EntryList[1]._ProgressBar.Visibility = Visibility.Visible;

                        _EntryList[0].Status = ProcessEntry.E_STATUS.COMPLETED;
                        _EntryList[1].Status = ProcessEntry.E_STATUS.RUNNING;
                        _EntryList[2].Status = ProcessEntry.E_STATUS.PENDING;
                        // SPLIT_FILE can arrive with either layout, so row 3 is set only when it
                        // exists.
                        if (_EntryList.Count > 3)
                        {
                            _EntryList[3].Status = ProcessEntry.E_STATUS.PENDING;
                        }
                        UpdatePercentage(progress.Percentage);
                        break;
                    // BURN_DISC, which includes converted BurnStatus reports, sets row 3 without a
                    // length check and so expects the four-row disc layout; an out-of-range index
                    // is caught and logged below.
                    case PROGRESS_STAGE.BURN_DISC:
                        updateDescription(TranslationManager.GetString((Int32)E_LID.ID_ACTIONINPROGRESS));

                        _EntryList[2]._Percentage.Visibility = Visibility.Visible;
                        _EntryList[2]._ProgressBar.Visibility = Visibility.Visible;

                        _EntryList[0].Status = ProcessEntry.E_STATUS.COMPLETED;
                        _EntryList[1].Status = ProcessEntry.E_STATUS.COMPLETED;
                        _EntryList[2].Status = ProcessEntry.E_STATUS.RUNNING;
                        _EntryList[3].Status = ProcessEntry.E_STATUS.PENDING;
                        UpdatePercentage(progress.Percentage);
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any exception from the stage handling is logged and swallowed, so the mutex is
                // still released below.
                String str = String.Format("CreatingRecoveryMediaPage::worker_ProgressChanged");
                LogManager.LogException(str, ex);
            }

            _mutex.ReleaseMutex();
        }

        /// <summary>
        /// Runs when a wait dialog closes, whether the user closed it or MediaArriveEvent did. It
        /// clears dlgIsActive on the dialog held in the field. If that dialog reports dlgIsCancel,
        /// the home event is posted; otherwise Home is enabled again so the user can leave.
        /// </summary>
        private void dlg_Closed(object sender, EventArgs e)
        {
            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, String.Format("--- start ---"));

            WaitingForMediaForm dlg = (WaitingForMediaForm)sender;

            dlgWaitForMedia.dlgIsActive = false;

            if (dlgWaitForMedia.dlgIsCancel)
            {
                Dispatcher.BeginInvoke(HomeButtonEvent, null, null);
            }
            else
            {
                _HomeButton.IsEnabled = true;
            }

            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, String.Format("--- end ---"));
        }
    }
}
