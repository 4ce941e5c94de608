/*
 * The recovery-media work of Director: whether the menu offers the media creation (or the Windows
 * recovery-drive tool instead), the media requirements RequestMediaPage lists, the rating of a
 * fixed drive that may be a USB flash drive, and the workers CreatingRecoveryMediaPage runs: the
 * USB flash drive (active FAT32 partition, copy, verify, boot sector) and one disc of a DVD /
 * DVD DL / BD set (the disc's files, whole, from the dat file RecoveryMediaRequirement.MediaCount
 * wrote, the set's Info.dat, burn, verify). Each worker reports
 * ProgressInfo stages to its page, records the status after each piece and leaves an E_REPORT in
 * e.Result. Worker_DetectInsertedMedia looks for the blank disc of the next piece.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Threading;
using BurnLibrary;
using BurnLibrary.Info;
using BurnLibrary.Manager;
using Rebecca.Managers;
using Rebecca.Units;
using ROOT.CIMV2.Win32;
using Storage.Interop.IMAPIv2;

namespace Rebecca
{
    public static partial class Director
    {
        /// <summary>
        /// Label of each burned disc; the piece number is appended.
        /// </summary>
        private const string RecoveryDiscVolumeName = "RECOVERY";

        /// <summary>
        /// Name of the set's information file on each disc.
        /// </summary>
        private const string InfoDatFileName = "Info.dat";

        /// <summary>
        /// Worker_DetectInsertedMedia looks this many times, this far apart, for the next disc.
        /// </summary>
        private const int DetectRetryCount = 3;
        private const int DetectRetryIntervalMs = 1000;

        #region menu checks
        /// <summary>
        /// Menu check: e.Result is true when there is a recovery partition to create media from.
        /// </summary>
        public static void Worker_IsCreateRecoveryMediaEnabled(object sender, DoWorkEventArgs e)
        {
            e.Result = RecoveryPartitionManager.Exists;
            LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, string.Format("Worker_IsCreateRecoveryMediaEnabled = {0}", e.Result));
        }

        /// <summary>
        /// Menu check: e.Result is true when the Windows recovery-drive tool, offered instead when
        /// there is no recovery image or the image is WIMBoot, is on the machine.
        /// </summary>
        public static void Worker_IsMSPBREnabled(object sender, DoWorkEventArgs e)
        {
            e.Result = File.Exists(ConfigManager.MicrosoftPBR.ExePath);
            LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, string.Format("Worker_IsMSPBREnabled = {0}", e.Result));
        }
        #endregion

        #region requirements and drive rating
        /// <summary>
        /// e.Result = List&lt;RecoveryMediaRequirement&gt;, one per media type RequestMediaPage
        /// offers. Each MediaCount is worked out here, on the worker, because the DVD counts scan
        /// the recovery partition and write the dat files the disc worker reads later.
        /// </summary>
        public static void Worker_GetRecoveryMediaRequirement(object sender, DoWorkEventArgs e)
        {
            LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, "--- start ---");

            List<RecoveryMediaRequirement> list = new List<RecoveryMediaRequirement>();
            RecoveryMediaRequirement.MEDIA_TYPE[] mediaTypes = {
                RecoveryMediaRequirement.MEDIA_TYPE.USB_FLASH_DRIVE,
                RecoveryMediaRequirement.MEDIA_TYPE.DVD,
                RecoveryMediaRequirement.MEDIA_TYPE.DVD_DL,
                RecoveryMediaRequirement.MEDIA_TYPE.BD,
            };
            foreach (RecoveryMediaRequirement.MEDIA_TYPE mediaType in mediaTypes)
            {
                RecoveryMediaRequirement requirement = new RecoveryMediaRequirement(mediaType);
                LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, string.Format("    {0}: MediaCount = {1}", mediaType, requirement.MediaCount));
                list.Add(requirement);
            }

            e.Result = list;
            LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, "--- end ---");
        }

        /// <summary>
        /// Rates a drive that Windows reports as fixed, as an int of MediaNomination, so that a USB
        /// flash drive reporting itself as fixed is still offered. The drive's disk is found through
        /// DiskManager; a drive without a disk found rates NOT_USB.
        /// </summary>
        /// <param name="driveLetter">Bare drive letter, e.g. "E"</param>
        public static int GetDriveNominationValueFromDriveLetter(string driveLetter)
        {
            int diskID, partID;
            long partCapacity;
            bool isDynamicDisk, hasExtendedPartition;
            MediaNomination nomination = MediaNomination.NOT_USB;

            if (DiskManager.GetPartitionInfoW7(driveLetter, out diskID, out partID, out partCapacity, out isDynamicDisk, out hasExtendedPartition))
            {
                try
                {
                    foreach (DiskDrive disk in DiskDrive.GetInstances())
                    {
                        if (disk.Path.RelativePath == string.Format(@"Win32_DiskDrive.DeviceID=""\\\\.\\PHYSICALDRIVE{0}""", diskID))
                        {
                            nomination = RateDisk(disk.InterfaceType, disk.MediaType, disk.Model);
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogManager.LogException("Director.GetDriveNominationValueFromDriveLetter", ex);
                }
            }

            LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, string.Format("Drive {0}: disk {1}, nomination = {2}", driveLetter, diskID, nomination));
            return (int)nomination;
        }

        /// <summary>
        /// The rating rule: a disk not on USB is NOT_USB; a USB disk whose media type says
        /// removable is the usual flash drive (CANON); a USB disk that reports hard-disk media but
        /// names itself a flash drive is another flash drive (OTHER); any other USB disk is a hard
        /// disk.
        /// </summary>
        internal static MediaNomination RateDisk(string interfaceType, string mediaType, string model)
        {
            if (!string.Equals(interfaceType, "USB", StringComparison.OrdinalIgnoreCase))
            {
                return MediaNomination.NOT_USB;
            }
            if ((mediaType ?? "").IndexOf("Removable", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return MediaNomination.USB_FLASH_DRIVE_CANON;
            }
            if ((model ?? "").IndexOf("Flash", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return MediaNomination.USB_FLASH_DRIVE_OTHER;
            }
            return MediaNomination.USB_HARD_DISK;
        }
        #endregion

        #region USB flash drive
        /// <summary>
        /// e.Argument = drive letter ("E"). Partitions the drive's disk (CREATE_ACTIVE_PARTITION),
        /// copies the recovery image and the factory-update files (COPY_FILE), verifies the copies
        /// (VERIFY_FILE), makes the drive bootable and records the status. e.Result = (int)E_REPORT.
        /// </summary>
        public static void Worker_CreateRecoveryFlashDrive(object sender, DoWorkEventArgs e)
        {
            LogManager.NewLine();
            LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, "--- start ---");
            BackgroundWorker worker = sender as BackgroundWorker;
            string driveLetter = ((string)e.Argument).Substring(0, 1);
            LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, string.Format("    [IN] driveLetter = {0}", driveLetter));

            e.Result = (int)CreateRecoveryFlashDrive(worker, driveLetter);

            LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, string.Format("--- end --- (Result = {0})", (E_REPORT)(int)e.Result));
        }

        private static E_REPORT CreateRecoveryFlashDrive(BackgroundWorker worker, string driveLetter)
        {
            int diskID, partID;
            long partCapacity;
            bool isDynamicDisk, hasExtendedPartition;
            if (!DiskManager.GetPartitionInfo(driveLetter, out diskID, out partID, out partCapacity, out isDynamicDisk, out hasExtendedPartition) || diskID < 0)
            {
                LogManager.LogMsg(LogManager.E_LEVEL.CRITICAL, string.Format("No disk found for drive {0}", driveLetter));
                return E_REPORT.FAIL_FINDING_DISK;
            }

            ReportStage(worker, PROGRESS_STAGE.CREATE_ACTIVE_PARTITION, 0);
            if (!DiskManager.Worker_CreateActivePartition(worker, diskID))
            {
                return E_REPORT.FAIL_CREATING_PARTITION;
            }
            // The partition script removes the letter and assigns the first free one.
            driveLetter = GetDriveLetterOfDisk(diskID, driveLetter);
            ReportStage(worker, PROGRESS_STAGE.CREATE_ACTIVE_PARTITION, 100);

            List<FilePairing> files = RecoveryPartitionManager.GetImageCopyList(driveLetter, false);
            string factoryRelativePath = RecoveryPartitionManager.FactoryUpdatePathRoot.Substring(RecoveryPartitionManager.DataRootPath.Length);
            files.AddRange(RecoveryPartitionManager.GetFactoryUpdateFileList(string.Format(@"{0}:\{1}", driveLetter, factoryRelativePath)));

            E_REPORT report = CopyAndVerifyFiles(worker, files);
            if (report != E_REPORT.SUCCESS)
            {
                return report;
            }

            if (!DiskManager.UpdateBootSect(driveLetter))
            {
                return E_REPORT.FAIL_UPDATING_BOOTSECT;
            }

            RecordCompletedPiece(new RecoveryMediaRequirement(RecoveryMediaRequirement.MEDIA_TYPE.USB_FLASH_DRIVE), 1);
            return E_REPORT.SUCCESS;
        }

        /// <summary>
        /// Copies the pairings to their full target paths (COPY_FILE) and verifies every copied
        /// file (VERIFY_FILE).
        /// </summary>
        internal static E_REPORT CopyAndVerifyFiles(BackgroundWorker worker, List<FilePairing> files)
        {
            ReportStage(worker, PROGRESS_STAGE.COPY_FILE, 0);
            if (!FileManager.Worker_CopyFiles(worker, files))
            {
                return E_REPORT.FAIL_COPYING;
            }
            return VerifyFiles(worker, files);
        }

        /// <summary>
        /// The drive letter now on the given disk (found through the logical-disk-to-partition
        /// links), or previousLetter when none is found.
        /// </summary>
        private static string GetDriveLetterOfDisk(int diskID, string previousLetter)
        {
            string result = previousLetter;
            try
            {
                foreach (LogicalDiskToPartition link in LogicalDiskToPartition.GetInstances())
                {
                    // Antecedent: Win32_DiskPartition.DeviceID="Disk #2, Partition #0"
                    // Dependent:  Win32_LogicalDisk.DeviceID="F:"
                    if (link.Antecedent.RelativePath.IndexOf(string.Format("Disk #{0},", diskID), StringComparison.OrdinalIgnoreCase) < 0)
                    {
                        continue;
                    }
                    string[] words = link.Dependent.RelativePath.Split('"');
                    if (words.Length > 1 && words[1].Length > 0)
                    {
                        result = words[1].Substring(0, 1);
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.LogException("Director.GetDriveLetterOfDisk", ex);
            }
            LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, string.Format("    Disk {0} has drive letter {1}", diskID, result));
            return result;
        }
        #endregion

        #region DVD / DVD DL / BD
        /// <summary>
        /// e.Argument = List&lt;object&gt; {nthPiece (1-based), RecoveryMediaRequirement, drive
        /// letter}. Prepares the n-th disc's files (SPLIT_FILE), burns them (BURN_DISC, the
        /// recorder's BurnStatus passed through), verifies the disc (VERIFY_FILE) and records the
        /// status. e.Result = (int)E_REPORT.
        /// </summary>
        public static void Worker_CreateRecoveryDisk_PreSplit(object sender, DoWorkEventArgs e)
        {
            LogManager.NewLine();
            LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, "--- start ---");
            BackgroundWorker worker = sender as BackgroundWorker;
            List<object> args = (List<object>)e.Argument;
            int nthPiece = (int)args[0];
            RecoveryMediaRequirement requirement = (RecoveryMediaRequirement)args[1];
            string driveLetter = ((string)args[2]).Substring(0, 1);
            LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, string.Format("    [IN] nthPiece = {0}, MediaType = {1}, MediaCount = {2}, driveLetter = {3}", nthPiece, requirement.MediaType, requirement.MediaCount, driveLetter));

            string tempDir;
            if (TempDir.CreateTempDir(out tempDir) != (int)ERROR_STATUS.SUCCESS)
            {
                e.Result = (int)E_REPORT.FAIL_PREPARING;
                return;
            }
            try
            {
                e.Result = (int)CreateRecoveryDisk(worker, nthPiece, requirement, driveLetter, tempDir);
            }
            finally
            {
                TempDir.DeleteTempDir(tempDir);
            }
            LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, string.Format("--- end --- (Result = {0})", (E_REPORT)(int)e.Result));
        }

        private static E_REPORT CreateRecoveryDisk(BackgroundWorker worker, int nthPiece, RecoveryMediaRequirement requirement, string driveLetter, string tempDir)
        {
            // The dat file is the one MediaCount wrote for this media type.
            string datPathName = requirement.DatName;
            // The dat's sources are written without their drive ("\preload\install.swm").
            string sourceRoot = RecoveryPartitionManager.DataRootPath.TrimEnd('\\');

            List<FilePairing> files;
            E_REPORT report = PrepareDiscFiles(worker, datPathName, nthPiece, sourceRoot, out files);
            if (report != E_REPORT.SUCCESS)
            {
                return report;
            }

            string infoDatPathName = Path.Combine(tempDir, InfoDatFileName);
            RecoveryMediaInfoManager.GenerateInfoDat(requirement, infoDatPathName);
            files.Add(new FilePairing(infoDatPathName, @"\" + InfoDatFileName, FileAttributes.Normal));
            ReportStage(worker, PROGRESS_STAGE.SPLIT_FILE, 100);

            report = BurnDiscFiles(worker, driveLetter, files, nthPiece);
            if (report != E_REPORT.SUCCESS)
            {
                return report;
            }

            // What was burned is read back from the disc's drive.
            List<FilePairing> burned = new List<FilePairing>();
            foreach (FilePairing file in files)
            {
                burned.Add(new FilePairing(file.SourcePathName, string.Format("{0}:{1}", driveLetter, file.TargetPathName), FileAttributes.Normal));
            }
            report = VerifyFiles(worker, burned);
            if (report != E_REPORT.SUCCESS)
            {
                return report;
            }

            RecordCompletedPiece(requirement, nthPiece);
            return E_REPORT.SUCCESS;
        }

        /// <summary>
        /// The n-th disc's files, from section [Disk{n-1}] source1/target1, source2/target2, ... of
        /// the dat file; sourceRoot is put in front of each source. The dat's plan puts each file
        /// whole on one disc, so each is burned whole. Reports SPLIT_FILE.
        /// </summary>
        /// <returns>FAIL_PREPARING when the section lists no file or a source is missing.</returns>
        internal static E_REPORT PrepareDiscFiles(BackgroundWorker worker, string datPathName, int nthPiece, string sourceRoot, out List<FilePairing> files)
        {
            LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, string.Format("    Disc {0} files from {1}", nthPiece, datPathName));
            ReportStage(worker, PROGRESS_STAGE.SPLIT_FILE, 0);

            files = new List<FilePairing>();
            INIParser parser = new INIParser(datPathName);
            string section = string.Format("Disk{0}", nthPiece - 1);
            List<string[]> entries = new List<string[]>();
            for (int k = 1; parser.Read(section, string.Format("source{0}", k)) != null; k++)
            {
                entries.Add(new string[] { sourceRoot + parser.Read(section, string.Format("source{0}", k)), parser.Read(section, string.Format("target{0}", k)) });
            }
            if (entries.Count == 0)
            {
                LogManager.LogMsg(LogManager.E_LEVEL.CRITICAL, string.Format("No file listed in [{0}]", section));
                return E_REPORT.FAIL_PREPARING;
            }

            for (int i = 0; i < entries.Count; i++)
            {
                string source = entries[i][0];
                string target = entries[i][1];
                if (!File.Exists(source))
                {
                    LogManager.LogMsg(LogManager.E_LEVEL.CRITICAL, string.Format("File \"{0}\" is not existing.", source));
                    return E_REPORT.FAIL_PREPARING;
                }
                LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format("    {0} => {1}", source, target));
                files.Add(new FilePairing(source, target, FileAttributes.Normal, new FileInfo(source).Length));
                ReportStage(worker, PROGRESS_STAGE.SPLIT_FILE, (i + 1) * 100.0 / entries.Count);
            }

            return E_REPORT.SUCCESS;
        }

        /// <summary>
        /// Burns the files to the disc through BurnLibrary (BURN_DISC; the burn reports its own
        /// BurnStatus progress to the worker).
        /// </summary>
        internal static E_REPORT BurnDiscFiles(BackgroundWorker worker, string driveLetter, List<FilePairing> files, int nthPiece)
        {
            ReportStage(worker, PROGRESS_STAGE.BURN_DISC, 0);
            int ret = BurnManager.BurnDisc(worker, driveLetter, files, string.Format("{0}{1}", RecoveryDiscVolumeName, nthPiece));
            LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, string.Format("    BurnDisc({0}) = 0x{1:X8}", driveLetter, ret));
            return (ret == (int)ERROR_STATUS.SUCCESS) ? E_REPORT.SUCCESS : E_REPORT.FAIL_BURNING;
        }

        /// <summary>
        /// e.Result = List&lt;object&gt; of the recorders holding a blank disc of the set's media
        /// type (from the status recorded after the last piece; any DVD / DVD DL / BD type when
        /// none is recorded), each a List&lt;object&gt; {drive letter, DriveType.CDRom, DISC_TYPE}.
        /// Looks a few times, a second apart, while the next disc is being inserted.
        /// </summary>
        public static void Worker_DetectInsertedMedia(object sender, DoWorkEventArgs e)
        {
            LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, "--- start ---");
            RecoveryMediaCreationStatus status = RecoveryMediaCreationStatusManager.GetStatus();
            RecoveryMediaRequirement.MEDIA_TYPE mediaType = (status == null) ? RecoveryMediaRequirement.MEDIA_TYPE.UNKNOWN : status._mediaType;

            List<object> matchedMediaList = new List<object>();
            for (int i = 0; i < DetectRetryCount && matchedMediaList.Count == 0; i++)
            {
                if (i > 0)
                {
                    Thread.Sleep(DetectRetryIntervalMs);
                }
                matchedMediaList = FindBlankDiscs(mediaType);
            }

            e.Result = matchedMediaList;
            LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, string.Format("--- end --- ({0} matched)", matchedMediaList.Count));
        }

        private static List<object> FindBlankDiscs(RecoveryMediaRequirement.MEDIA_TYPE mediaType)
        {
            List<object> matched = new List<object>();
            List<RecorderInfo> recorders;
            RecorderManager.GetRecorderInfoList(out recorders);
            foreach (RecorderInfo recorder in recorders)
            {
                string driveLetter = recorder.DriveLetter.Substring(0, 1);
                MsftDiscFormat2Data burner;
                if (RecorderManager.GetBurnerObject(driveLetter, out burner) != (int)ERROR_STATUS.SUCCESS)
                {
                    continue;
                }
                DISC_TYPE discType = (DISC_TYPE)burner.CurrentPhysicalMediaType;
                // With no disc the drive reports no physical type, and there is no blank state to ask.
                bool isBlank = discType != DISC_TYPE.NONE && burner.MediaHeuristicallyBlank;
                if (Marshal.IsComObject(burner))
                {
                    Marshal.FinalReleaseComObject(burner);
                }

                LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, string.Format("    {0}: discType = {1}, blank = {2}", driveLetter, discType, isBlank));
                if (isBlank && IsDiscOfMediaType(discType, mediaType))
                {
                    matched.Add(new List<object> { driveLetter, DriveType.CDRom, discType });
                }
            }
            return matched;
        }

        /// <summary>
        /// The disc types each media type is burned on, as RequestMediaPage maps them; UNKNOWN
        /// takes any of them.
        /// </summary>
        private static bool IsDiscOfMediaType(DISC_TYPE discType, RecoveryMediaRequirement.MEDIA_TYPE mediaType)
        {
            bool isDVD = (discType == DISC_TYPE.DVD_PLUS_R || discType == DISC_TYPE.DVD_MINUS_R);
            bool isDVD_DL = (discType == DISC_TYPE.DVD_DL_PLUS_R || discType == DISC_TYPE.DVD_DL_MINUS_R);
            bool isBD = (discType == DISC_TYPE.BDR || discType == DISC_TYPE.BDRE);
            switch (mediaType)
            {
                case RecoveryMediaRequirement.MEDIA_TYPE.DVD: return isDVD;
                case RecoveryMediaRequirement.MEDIA_TYPE.DVD_DL: return isDVD_DL;
                case RecoveryMediaRequirement.MEDIA_TYPE.BD: return isBD;
                case RecoveryMediaRequirement.MEDIA_TYPE.UNKNOWN: return isDVD || isDVD_DL || isBD;
                default: return false;
            }
        }
        #endregion

        #region shared steps
        /// <summary>
        /// Compares each file's copy (TargetPathName, a full path) with its source by size and MD5
        /// hash, reporting VERIFY_FILE by bytes checked. Folders are skipped.
        /// </summary>
        /// <returns>FAIL_VERIFYING on the first copy that is missing or differs.</returns>
        internal static E_REPORT VerifyFiles(BackgroundWorker worker, List<FilePairing> files)
        {
            ReportStage(worker, PROGRESS_STAGE.VERIFY_FILE, 0);

            long totalSize = 0;
            foreach (FilePairing file in files)
            {
                if (File.Exists(file.SourcePathName))
                {
                    totalSize += new FileInfo(file.SourcePathName).Length;
                }
            }

            long verifiedSize = 0;
            foreach (FilePairing file in files)
            {
                if (Directory.Exists(file.SourcePathName))
                {
                    continue;
                }
                if (!File.Exists(file.SourcePathName) || !File.Exists(file.TargetPathName)
                    || new FileInfo(file.SourcePathName).Length != new FileInfo(file.TargetPathName).Length
                    || GetMD5(file.SourcePathName) != GetMD5(file.TargetPathName))
                {
                    LogManager.LogMsg(LogManager.E_LEVEL.CRITICAL, string.Format("Verify failed: {0} => {1}", file.SourcePathName, file.TargetPathName));
                    return E_REPORT.FAIL_VERIFYING;
                }
                verifiedSize += new FileInfo(file.SourcePathName).Length;
                if (verifiedSize < totalSize)
                {
                    ReportStage(worker, PROGRESS_STAGE.VERIFY_FILE, Math.Floor(verifiedSize * 100.0 / totalSize));
                }
            }

            ReportStage(worker, PROGRESS_STAGE.VERIFY_FILE, 100);
            return E_REPORT.SUCCESS;
        }

        private static string GetMD5(string pathName)
        {
            using (MD5 md5 = MD5.Create())
            using (FileStream stream = File.OpenRead(pathName))
            {
                return BitConverter.ToString(md5.ComputeHash(stream));
            }
        }

        /// <summary>
        /// Records that the piece is done, in memory and on the machine.
        /// </summary>
        internal static void RecordCompletedPiece(RecoveryMediaRequirement requirement, int nthPiece)
        {
            RecoveryMediaCreationStatusManager.SetStatus(requirement, nthPiece);
            RecoveryMediaCreationStatusManager.WriteStatusToMachine();
            LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, string.Format("    Status: {0} piece {1} of {2}", requirement.MediaType, nthPiece, requirement.MediaCount));
        }

        private static void ReportStage(BackgroundWorker worker, PROGRESS_STAGE stage, double percentage)
        {
            if (worker == null || !worker.WorkerReportsProgress)
            {
                return;
            }
            ProgressInfo progress = new ProgressInfo(stage);
            progress.Percentage = percentage;
            worker.ReportProgress((int)percentage, progress);
        }
        #endregion
    }
}
