/*
 * Finds the recovery partition among fixed drives by its marker files and builds lists of its
 * files to copy to other media. Drive roots are looked up again on every property read. Two static
 * RecoverySourceRule objects hold the image and factory-update roots and their ignore lists; they
 * are built once when the type is first used. The copy-list methods add or remove the install*.swm
 * parts in the shared image rule and then call ScanRoot, which walks folders depth-first and
 * returns FilePairing entries with files in descending size order. The size methods add up the
 * lengths in those same lists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Management;
using BurnLibrary;
using BurnLibrary.Info;
using Rebecca.Units;


namespace Rebecca.Managers
{
    /// <summary>
    /// Every member is static, so the rule objects, the replacement map, the WinRE cache and the
    /// logOne flag are shared by all callers in the process.
    /// </summary>
    class RecoveryPartitionManager
    {
        public enum RP_STATUS
        {
            NONE = 0,
            EXISTING = 1,
            UNKNOWN = 2
        }

        /// <summary>
        /// Image rule rooted at DataRootPath as found when the type was first used. Each
        /// GetImageCopyList call changes its ignored-file list, so the caller's ignoreBaseWim
        /// choice stays in effect for later scans and size sums.
        /// </summary>
        static RecoverySourceRule _ImageRule = null;
        /// <summary>
        /// Rule rooted at the chosen factory-update folder; it feeds the factory lists and
        /// FactoryUpdatePathRoot.
        /// </summary>
        static RecoverySourceRule _FactoryUpdateRule = null;
        /// <summary>
        /// Maps lowercase source paths, relative to a rule root, to replacement target names;
        /// AddMapping fills it and ScanRoot reads it.
        /// </summary>
        static Dictionary<string, string> _ReplaceMapping = new Dictionary<string, string>();


        /// <summary>
        /// WinRE probe cache: -1 means not yet run, 0 means absent, 1 means present.
        /// </summary>
        static int existWinRE = -1;
        #region static constructor
        /// <summary>
        /// Runs once, before the type is first used, so both rule roots come from the drives
        /// present at that moment. If no marker drive exists, DataRootPath is "" and the roots
        /// become relative paths.
        /// </summary>
        static RecoveryPartitionManager()
        {
            // Prepare rule
            string factoryFolderName = "";
            // The first factory folder that exists wins, checked in this order.
            // System.sav\FactoryUpdate is chosen when neither of the others exists, even if it is
            // missing too; ScanRoot then returns nothing for it.
            if (Directory.Exists(string.Format(@"{0}FactoryUpdate\", DataRootPath)))
            {
                factoryFolderName = string.Format(@"FactoryUpdate");
            }
            else if (Directory.Exists(string.Format(@"{0}Preload\FactoryUpdate\", DataRootPath)))
            {
                factoryFolderName = string.Format(@"Preload\FactoryUpdate");
            }
            else
            {
                factoryFolderName = string.Format(@"System.sav\FactoryUpdate");
            }

            _ImageRule = new RecoverySourceRule(RecoverySourceRule.SOURCE_TYPE.IMAGE, RecoveryPartitionManager.DataRootPath);
            // The factory folder is left out of the image scan, so its files are counted and
            // copied only through the factory-update rule.
            _ImageRule.AddIgnoredDirPathName(factoryFolderName);
            _ImageRule.AddIgnoredDirPathName("$RECYCLE.BIN");
            _ImageRule.AddIgnoredFilePathName(@"Recovery\WindowsRE\WinRE.wim"); // Issue 215839: WinRE enlarges recovery partition size drastically

            _ImageRule.AddIgnoredDirPathName("System Volume Information");
            _ImageRule.AddIgnoredFilePathName(@"Recovery\_CNBRP2.FLG");
            _ImageRule.AddIgnoredFilePathName(@"ixvevo\recovery\config\RM-RecoveryPart.FLG");
            _ImageRule.AddIgnoredFilePathName("RPCONFIG.LOG");
            // ScanRoot skips any file with the Temporary attribute set, whatever other attributes
            // it has.
            _ImageRule.AddIgnoredFileAttribute(FileAttributes.Temporary);

            // For Factory Update
            string factoryUpdatePathName = string.Format(@"{0}{1}\", DataRootPath, factoryFolderName);
            // The root ends in a backslash, so relative paths cut at its length have no leading
            // separator: "D:\FactoryUpdate\a.cab" gives "a.cab".
            _FactoryUpdateRule = new RecoverySourceRule(RecoverySourceRule.SOURCE_TYPE.FACTORY_UPDATE, factoryUpdatePathName);
            _FactoryUpdateRule.AddIgnoredFileAttribute(FileAttributes.Temporary);
        }
        #endregion
        #region public methods
        /// <summary>
        /// Keys are lowercased to match the lowercased relative paths that ScanRoot looks up. The
        /// first value for a key wins and later duplicates are dropped. Example:
        /// AddMapping(@"Recovery\A.ini", "B.ini") stores "recovery\a.ini", so a scan with
        /// DestPathRoot "F:\" sends that file to "F:\B.ini".
        /// </summary>
        public static void AddMapping(string key, string value)
        {
            key = key.ToLower(); // Lowercase the key every time
            if (_ReplaceMapping.ContainsKey(key))
                return;
            _ReplaceMapping.Add(key, value);
        }

        #endregion

        #region Properties
        /// <summary>
        /// if restore flag is exisit, tool will recovery data after burning, and reboot
        /// </summary>
        public static bool HasRestoreFlag
        {
            // The file is checked on every read, so creating or deleting the flag changes the
            // result at once.
            get
            {
                string flagName = ConfigManager.RecoveryMedia.RPRestoreFlagPathName;
                return File.Exists(flagName);
            }
        }

        // WinRE disk volume
        public static bool ExistsPartWinRE
        {
            get {
                // The script runs only on the first read. Later reads return the cached answer for
                // the rest of the process, even if the partitions change.
                if (existWinRE == -1)
                {
                    LogManager.NewLine();
                    LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, "--- start ---");

                    System.Diagnostics.Process process = new System.Diagnostics.Process();
                    // The script must sit next to the executable. If it is missing, Start throws
                    // before the cache is set, so the next read tries again.
                    process.StartInfo.FileName = System.AppDomain.CurrentDomain.BaseDirectory + "QueryWinRE.cmd";
                    // do not display QueryWinRE.cmd window
                    process.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                    process.Start();
                    // Blocks the calling thread until the script ends; only its exit code is used.
                    process.WaitForExit();
                    int exitCode = process.ExitCode;
                    process.Close();
                    LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, "Command: " + process.StartInfo.FileName);
                    LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, "Return: " + exitCode);
                    LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, "        " + exitCode);
                    // Exit code 0 means WinRE is present; any other code counts as absent.
                    if (exitCode == 0)
                    {
                        LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, "WinRE detected!");
                        existWinRE = 1;
                    }
                    else
                    {
                        LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, "WinRE no detected!");
                        existWinRE = 0;
                    }
                    LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, "--- end ---");
                }
                if(existWinRE == 1)
                    return true;
                else
                    return false;			
            }
        }

        /// <summary>
        /// Check RecoveryMediaInfoManager is initialized or not.
        /// </summary>
        public static bool Exists
        {
            // True when either root path is non-empty. Any exception while probing the drives is
            // logged and reported as false.
            get
            {
                try
                {
                    if ((RecoveryPartitionManager.ToolRootPath == "") && (RecoveryPartitionManager.DataRootPath == ""))
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    string msg = string.Format("RecoveryMediaInfoManager.Exists");
                    LogManager.LogException(msg, ex);
                    return false;
                }
            }
        }

        /// <summary>
        /// Drive roots look like "D:\", so the first character is the drive letter. Returns "" when
        /// no root was found.
        /// </summary>
        public static string ToolDriveLetter
        {
            get
            {
                if (RecoveryPartitionManager.ToolRootPath.Length == 0)
                {
                    return "";
                }
                else
                {
                    return RecoveryPartitionManager.ToolRootPath.Substring(0, 1);
                }
            }
        }

        /// <summary>
        /// Same first-character rule as ToolDriveLetter, applied to the data root.
        /// </summary>
        public static string DataDriveLetter
        {
            get
            {
                if (RecoveryPartitionManager.DataRootPath.Length == 0)
                {
                    return "";
                }
                else
                {
                    return RecoveryPartitionManager.DataRootPath.Substring(0, 1);
                }
            }
        }

        /// <summary>
        /// Scans all drives again on every read. Only Fixed drives are checked, in the order
        /// GetDrives returns them. The first whose root holds RPCONFIG2.LOG or Recovery\_CNBRP2.FLG
        /// wins; "" if none does.
        /// </summary>
        public static string ToolRootPath
        {
            get
            {
                string result = "";
                DriveInfo[] driveInfoArr = DriveInfo.GetDrives();

                foreach (DriveInfo driveInfo in driveInfoArr)
                {
                    if (driveInfo.DriveType == DriveType.Fixed)
                    {
                        string driveRoot = driveInfo.Name;

                        //proc: detect "\\RPCONFIG2.LOG" or "\\Recovery\\_CNBRP2.FLG" in root
                        string configPath = string.Format(@"{0}RPCONFIG2.LOG", driveRoot);
                        if (File.Exists(configPath))
                        {
                            result = driveRoot;
                            break;
                        }
                        configPath = string.Format(@"{0}Recovery\_CNBRP2.FLG", driveRoot);
                        if (File.Exists(configPath))
                        {
                            result = driveRoot;
                            break;
                        }
                    }
                }

                return result;
            }
        }
        
        /// <summary>
        /// True only when a data root exists and is a different drive root from the tool root.
        /// </summary>
        public static bool Has2ndRecoveryPartition
        {
            get
            {
                if ((RecoveryPartitionManager.DataRootPath != "") && (RecoveryPartitionManager.DataRootPath != RecoveryPartitionManager.ToolRootPath))
                {
                    return true;
                }
                return false;
            }
        }
        

        /// <summary>
        /// Uses the same marker tests as ToolRootPath. Each fixed drive without a marker sets the
        /// result to ToolRootPath and the loop goes on, so a marked drive found later still
        /// replaces that fallback.
        /// </summary>
        public static string DataRootPath
        {
            get
            {
                string result = "";
                DriveInfo[] driveInfoArr = DriveInfo.GetDrives();

                foreach (DriveInfo driveInfo in driveInfoArr)
                {
                    if (driveInfo.DriveType == DriveType.Fixed)
                    {
                        string driveRoot = driveInfo.Name;

                        //proc: detect "\\RPCONFIG2.LOG" or "\\Recovery\\_CNBRP2.FLG" in root
                        string configPath = string.Format(@"{0}RPCONFIG2.LOG", driveRoot);
                        if (File.Exists(configPath))
                        {
                            result = driveRoot;
                            break;
                        }
                        configPath = string.Format(@"{0}Recovery\_CNBRP2.FLG", driveRoot);
                        if (File.Exists(configPath))
                        {
                            result = driveRoot;
                            break;
                        }

                        // NOTE: BELOW CODE IS THE LAST ESCAPE
                        // ####################################################################

                        // Use toolset partition as the last escape
                        result = ToolRootPath;
                    }
                }

                return result;
            }
        }

        #endregion

        #region Usedspace/Total Property Members

        /// <summary>
        /// Needs a tool root to have been found, because the DriveInfo constructor rejects an empty
        /// drive name. Used space is total size minus the free space available to the current user:
        /// 20 GB total and 5 GB free gives 15 GB.
        /// </summary>
        public static long GetRPUsedSpaceInByte()
        {
            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format(@"--- start ---"));
            DriveInfo rpDriveInfo = new DriveInfo(RecoveryPartitionManager.ToolDriveLetter);

            long usedSpaceInByte = rpDriveInfo.TotalSize - rpDriveInfo.AvailableFreeSpace;

            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format(@"    [RETURN] usedSpaceInByte = {0} byte", usedSpaceInByte));
            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format(@"--- end ---"));
            return usedSpaceInByte;
        }

        /// <summary>
        /// With useFixedToolsetSize, the estimate is the default PE size plus the split image
        /// parts. Otherwise it measures every file the image scan would copy.
        /// </summary>
        public static long GetImageSizeInByte(bool useFixedToolsetSize)
        {
            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format(@"--- start ---"));
            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format(@"    [IN] useFixedToolsetSize = {0}", useFixedToolsetSize));
            long filesize = 0;

            if (useFixedToolsetSize)
            {
                // sizeDefaultPE is in megabytes and is converted to bytes before it is added.
                filesize += UnitConvert.MBToByte(RecoveryMediaInfoManager.sizeDefaultPE);

                // Issue 215832: If Platform does not care recovery partition size, dynamically check all SWM binaries.
                string installPathInRP = RecoveryPartitionManager.BaseWimPathName; // installPath 
                string swm_folder = GetImageFolder(installPathInRP);
                int i = 1;
                string swm_target = string.Format(@"{0}\install.swm", swm_folder);
                LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, string.Format(@"SWM File {0} {1}", i, swm_target));

                if (!File.Exists(swm_target))
                {
                    LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, string.Format(@"SWM File {0} is not exists", swm_target));
                }

                // Parts are named install.swm, install2.swm, install3.swm and so on. Counting
                // stops at the first gap, so with install.swm and install3.swm only the first is
                // counted.
                while (File.Exists(swm_target))
                {
                    FileInfo fileInfo_swm_target = new FileInfo(swm_target);
                    filesize += fileInfo_swm_target.Length;
                    i++;
                    swm_target = string.Format(@"{0}\install{1}.swm", swm_folder, i);
                }
            }
            else
            {
                // Passing false takes the install*.swm parts off the ignore list, so the split
                // image is included. The shared rule keeps that state for later callers.
                List<FilePairing> pairings = RecoveryPartitionManager.GetImageCopyList(false);

                for (int i = 0; i < pairings.Count; i++)
                {
                    FilePairing pair = pairings[i];
                    FileInfo fileInfo = new FileInfo(pair.SourcePathName);

                    // Files that disappeared since the scan are skipped instead of failing the
                    // sum.
                    if (fileInfo.Exists)
                    {
                        filesize += fileInfo.Length;
                    }
                }
            }

            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format(@"    [RETURN] filesize = {0} byte", filesize));
            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format(@"--- end ---"));

            return filesize;
        }


        public static long GetFactorySizeInByte()
        {
            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format(@"--- start ---"));

            long filesize = 0;
            // The destination root does not change sizes, so "" is passed, which the callee turns
            // into "\".
            List<FilePairing> pairings = RecoveryPartitionManager.GetFactoryUpdateFileList("");

            for (int i = 0; i < pairings.Count; i++)
            {
                FilePairing pair = pairings[i];
                FileInfo fileInfo = new FileInfo(pair.SourcePathName);

                if (fileInfo.Exists)
                {
                    filesize += fileInfo.Length;
                }
            }

            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format(@"    [RETURN] filesize = {0} byte", filesize));
            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format(@"--- end ---"));

            return filesize;
        }

        #endregion


        #region Copy List


        /// <summary>
        /// Lists the factory update image parts, sorted by descending size, with targets relative
        /// to the destination root, such as "\factoryupdate2.swm".
        /// </summary>
        public static List<FilePairing> GetFactoryUpdateWimList()
        {
            LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, string.Format(@"--- handle FACTORY UPDATE SWM file ---"));
            List<FilePairing> list = new List<FilePairing>();

            int i = 1;
            // FactoryUpdatePathRoot ends in a backslash, so GetDirectoryName only drops it:
            // "D:\FactoryUpdate\" gives "D:\FactoryUpdate".
            string swm_folder = Path.GetDirectoryName(RecoveryPartitionManager.FactoryUpdatePathRoot);
            string swm_filename = @"\factoryupdate.swm";
            string swm_full_target = string.Format(@"{0}{1}", swm_folder, swm_filename);
            // Uses the same numbering as the install parts: factoryupdate.swm, factoryupdate2.swm
            // and so on, stopping at the first missing number.
            while (File.Exists(swm_full_target))
            {
                int index = 0;
                FileInfo fileInfo_swm_target = new FileInfo(swm_full_target);
                FilePairing pair = new FilePairing(swm_full_target, swm_filename, FileAttributes.Normal, fileInfo_swm_target.Length);

                // Counts the entries at least as large as the new one. The list is kept in
                // descending order, so that count is the insert position. Example: sizes [300,
                // 100] with a new 200 give index 1, making [300, 200, 100]; for equal sizes,
                // earlier entries stay first.
                foreach (FilePairing dest in list)
                {
                    if (pair.Length <= dest.Length)
                    {
                        index++;
                    }
                }
                list.Insert(index, pair);
                i++;
                swm_filename = string.Format(@"\factoryupdate{0}.swm", i);
                swm_full_target = string.Format(@"{0}{1}", swm_folder, swm_filename);
            }
            
            LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, string.Format(@"--- handle FACTORY UPDATE WIM file ---"));

            swm_folder = Path.GetDirectoryName(RecoveryPartitionManager.FactoryUpdatePathRoot);
            swm_filename = @"\factoryupdate.wim";
            swm_full_target = string.Format(@"{0}{1}", swm_folder, swm_filename);
            // The single-file .wim, if present, is placed in the same size order as the parts.
            if (File.Exists(swm_full_target))
            {
                int index = 0;
                FileInfo fileInfo_swm_target = new FileInfo(swm_full_target);
                FilePairing pair = new FilePairing(swm_full_target, swm_filename, FileAttributes.Normal, fileInfo_swm_target.Length);

                foreach (FilePairing dest in list)
                {
                    if (pair.Length <= dest.Length)
                    {
                        index++;
                    }
                }
                list.Insert(index, pair);
            }


            return list;
        }


        /// <summary>
        /// Get the factory update file list
        /// </summary>
        /// <param name="DestPathRoot"></param>
        /// <returns></returns>
        public static List<FilePairing> GetFactoryUpdateFileList(string DestPathRoot)
        {
            List<FilePairing> list = new List<FilePairing>();

            // An empty destination root becomes "\", so targets are root-relative, such as
            // "\a.cab".
            if (DestPathRoot.Length == 0)
                DestPathRoot = @"\";

            ScanRoot(_FactoryUpdateRule.RootPath, DestPathRoot, _FactoryUpdateRule, false, ref list);

            return list;
        }

        
        /// <summary>
        /// Get the image file list
        /// </summary>
        /// <param name="DestDriveLetter">Destination drive letter (e.g., F), pass empty string to use DestPathRoot mode</param>
        /// <param name="ignoreBaseWim">Copy WIM or not (always true in TTS file recovery)</param>
        /// <returns></returns>
        public static List<FilePairing> GetImageCopyList(string DestDriveLetter, bool ignoreBaseWim)
        {
            LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, string.Format(@"GetImageCopyList start DestDriveLetter={0}, ignoreBaseWim={1}", DestDriveLetter, ignoreBaseWim));

            List<FilePairing> list = new List<FilePairing>();


            // A bare letter "F" becomes "F:\" and an empty value becomes "\". Anything longer is
            // used as given, so it should end in a separator, because ScanRoot appends relative
            // paths to it directly.
            if (DestDriveLetter.Length == 1)
            {
                DestDriveLetter = string.Format(@"{0}:\", DestDriveLetter);
            }
            else if (DestDriveLetter.Length == 0)
            {
                DestDriveLetter = @"\";
            }
            // Changing the ignore list on the shared rule before scanning decides whether the
            // split install image is copied; the change stays after the call returns.
            if (ignoreBaseWim)
            {
                // Issue 215832: If Platform does not care recovery partition size, dynamically check all SWM binaries.
                int i = 1;
                string swm_installPath = RecoveryPartitionManager.BaseWimPathName; // installPath 
                string swm_folder = GetImageFolder(swm_installPath);
                string swm_target = string.Format(@"{0}\install.swm", swm_folder);
                while (File.Exists(swm_target))
                {
                    FileInfo fileInfo_swm_target = new FileInfo(swm_target);
                    // Ignored entries are relative to DataRootPath: "D:\Preload\install.swm" with
                    // root "D:\" gives "Preload\install.swm".
                    _ImageRule.AddIgnoredFilePathName(swm_target.Substring(RecoveryPartitionManager.DataRootPath.Length));
                    LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, string.Format(@"_ImageRule.AddIgnoredFilePathName {0}", swm_target.Substring(RecoveryPartitionManager.DataRootPath.Length)));

                    i++;
                    swm_target = string.Format(@"{0}\install{1}.swm", swm_folder, i);
                }
            }
            else
            {
                // Issue 215832: If Platform does not care recovery partition size, dynamically check all SWM binaries.
                int i = 1;
                string swm_installPath = RecoveryPartitionManager.BaseWimPathName; // installPath 
                string swm_folder = GetImageFolder(swm_installPath);
                string swm_target = string.Format(@"{0}\install.swm", swm_folder);
                while (File.Exists(swm_target))
                {
                    FileInfo fileInfo_swm_target = new FileInfo(swm_target);
                    _ImageRule.RemoveIgnoredFilePathName(swm_target.Substring(RecoveryPartitionManager.DataRootPath.Length));
                    LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, string.Format(@"_ImageRule.RemoveIgnoredFilePathName {0}", swm_target.Substring(RecoveryPartitionManager.DataRootPath.Length)));

                    i++;
                    swm_target = string.Format(@"{0}\install{1}.swm", swm_folder, i);
                }
            }

            // Scans the tool root first and the data root only when it is a different drive, so
            // one partition is not listed twice. Folder pairings are included so the target
            // folders can be created.
            ScanRoot(RecoveryPartitionManager.ToolRootPath, DestDriveLetter, _ImageRule, true, ref list);
            if (RecoveryPartitionManager.DataRootPath != RecoveryPartitionManager.ToolRootPath)
            {
                ScanRoot(RecoveryPartitionManager.DataRootPath, DestDriveLetter, _ImageRule, true, ref list);
            }

            return list;
        }


        /// <summary>
        /// Applies the same ignore-list change as the other overload. Here every target is
        /// root-relative, folders are not listed, and the data root is scanned before the tool
        /// root.
        /// </summary>
        public static List<FilePairing> GetImageCopyList(bool ignoreBaseWim)
        {
            List<FilePairing> list = new List<FilePairing>();

            if (ignoreBaseWim)
            {
                // Issue 215832: If Platform does not care recovery partition size, dynamically check all SWM binaries.
                int i = 1;
                string swm_installPath = RecoveryPartitionManager.BaseWimPathName; // installPath 
                string swm_folder = GetImageFolder(swm_installPath);
                string swm_target = string.Format(@"{0}\install.swm", swm_folder);
                while (File.Exists(swm_target))
                {
                    FileInfo fileInfo_swm_target = new FileInfo(swm_target);
                    _ImageRule.AddIgnoredFilePathName(swm_target.Substring(RecoveryPartitionManager.DataRootPath.Length));
                    LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, string.Format(@"_ImageRule.AddIgnoredFilePathName {0}", swm_target.Substring(RecoveryPartitionManager.DataRootPath.Length)));

                    i++;
                    swm_target = string.Format(@"{0}\install{1}.swm", swm_folder, i);
                }

            }
            else
            {
                // Issue 215832: If Platform does not care recovery partition size, dynamically check all SWM binaries.
                int i = 1;
                string swm_installPath = RecoveryPartitionManager.BaseWimPathName; // installPath 
                string swm_folder = GetImageFolder(swm_installPath);
                string swm_target = string.Format(@"{0}\install.swm", swm_folder);
                while (File.Exists(swm_target))
                {
                    FileInfo fileInfo_swm_target = new FileInfo(swm_target);
                    _ImageRule.RemoveIgnoredFilePathName(swm_target.Substring(RecoveryPartitionManager.DataRootPath.Length));
                    LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, string.Format(@"_ImageRule.RemoveIgnoredFilePathName {0}", swm_target.Substring(RecoveryPartitionManager.DataRootPath.Length)));

                    i++;
                    swm_target = string.Format(@"{0}\install{1}.swm", swm_folder, i);
                }
            }
            // "\\" in a regular string literal is a single backslash, so targets start with "\".
            ScanRoot(RecoveryPartitionManager.DataRootPath, "\\", _ImageRule, false, ref list);
            if (RecoveryPartitionManager.DataRootPath != RecoveryPartitionManager.ToolRootPath)
            {
                ScanRoot(RecoveryPartitionManager.ToolRootPath, "\\", _ImageRule, false, ref list);				
            }
			
            LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, string.Format(@"ScanRoot Complete DataRootPath={0}", RecoveryPartitionManager.DataRootPath));
            return list;
        }

        /// <summary>
        /// The factory rule's root, set once by the static constructor, including its trailing
        /// backslash; "" only when the rule is null.
        /// </summary>
        public static string FactoryUpdatePathRoot
        {
            get
            {
                string result = "";
                if (_FactoryUpdateRule != null)
                {
                    result = _FactoryUpdateRule.RootPath;
                }
                return result;
            }
        }

        #endregion

        /// <summary>
        /// Starts false and becomes true once ScanRoot accepts its first file. From then on,
        /// skipped and ignored files are no longer logged in any later scan in the process.
        /// </summary>
        static bool logOne = false;

        #region Internal Methods

        /// <summary>
        /// Traverse all files and folders in a specific path
        /// </summary>
        /// <param name="RootDir"></param>
        /// <param name="DestPathRoot"></param>
        /// <param name="rule"></param>
        /// <param name="AddDirPairing"></param>
        /// <param name="list"></param>
        private static void ScanRoot(string RootDir, string DestPathRoot, RecoverySourceRule rule, bool AddDirPairing, ref List<FilePairing> list)
        {

            // A missing root, such as the fallback factory folder, produces no entries instead of
            // an error.
            if (!Directory.Exists(RootDir))
                return;

            // One try block covers this folder level. A failure such as access denied is logged
            // and ends this level only. Each recursive call has its own handler, so the parent
            // goes on with its next subfolder.
            try
            {
                DirectoryInfo dirInfo = new DirectoryInfo(RootDir);

                //Process all files in directory
                FileInfo[] fileArr = dirInfo.GetFiles();
                foreach (FileInfo fi in fileArr)
                {

                    // check file attribute
                    if (rule.IgnoredFileAttributeList.Exists(attribute => (fi.Attributes & attribute) == attribute))
                    {
                        if (!logOne)
                        {
                            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format(@"    Skip file - {0}", fi.FullName));
                        }
                        continue;
                    }

                    string relPath = fi.FullName;
                    // Relative paths are cut at rule.RootPath's length, so RootDir is expected to
                    // start with that root. Example: root "D:\" and "D:\Recovery\_CNBRP2.FLG" give
                    // "recovery\_cnbrp2.flg".
                    relPath = relPath.Substring(rule.RootPath.Length).ToLower();
                    if (rule.IgnoredFilePathNameList.Contains(relPath.ToLower()))
                    {
                        if (!logOne)
                        {
                            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format(@"    Ignore file - {0}", fi.FullName));
                        }
                        continue;
                    }


                    logOne = true;
                    //Prepare file parining
                    string sourcePathName = fi.FullName;
                    string relPath2 = fi.FullName.Substring(rule.RootPath.Length).ToLower();
                    string targetPathName = "";

                    // Change mapping file path
                    if (_ReplaceMapping.ContainsKey(relPath2))
                    {
                        targetPathName = string.Format(@"{0}{1}", DestPathRoot, _ReplaceMapping[relPath2]);
                    }
                    else
                    {
                        targetPathName = string.Format(@"{0}{1}", DestPathRoot, fi.FullName.Substring(rule.RootPath.Length));
                    }

                    FileInfo fileInfo = new FileInfo( sourcePathName );
                    FilePairing pair = new FilePairing(sourcePathName, targetPathName, fileInfo.Attributes, fileInfo.Length);

                    // Keeps files in descending size order: the index counts the entries at least
                    // as large. Folder entries have length -1 and are never counted, so files stay
                    // first and folders follow them.
                    int index = 0;
                    foreach (FilePairing dest in list)
                    {
                        if (pair.Length <= dest.Length)
                        {
                            index++;
                        }
                    }
                    list.Insert(index, pair);



                }


                //Process all sub folders by DFS (Depth First Search)
                DirectoryInfo[] dirArr = dirInfo.GetDirectories();

                foreach (DirectoryInfo dInfo in dirArr)
                {
                    // Any folder whose full path contains this text is skipped along with its
                    // whole subtree, whatever the rule says.
                    if (dInfo.FullName.Contains("System Volume Information"))
                    {
                        LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format(@"DirInfo.FullName contains System Volume Information - continue: {0}", dInfo.FullName));
                        continue;
                    }

                    // check file attribute
                    if ((dInfo.Attributes & FileAttributes.Temporary) == FileAttributes.Temporary)
                    {
                        LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format(@"    Skip Dir - {0}", dInfo.FullName));
                        continue;
                    }

                    string subDirPath = dInfo.FullName;
                    subDirPath = subDirPath.Substring(rule.RootPath.Length).ToLower();
                    // An ignored folder drops its entire subtree, because the recursion below is
                    // never reached.
                    if (rule.IgnoredDirPathNameList.Contains(subDirPath))
                    {
                        LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format(@"    Skip Dir - {0}", dInfo.FullName));
                        continue;
                    }

                   

                    string sourceDirPathName = dInfo.FullName;
                    // Replace removes every occurrence of the root text, case-sensitively, leaving
                    // targets such as DestPathRoot followed by "Recovery".
                    string targetDirPathName = string.Format (@"{0}{1}", DestPathRoot, dInfo.FullName.Replace(rule.RootPath, ""));

                    if (AddDirPairing)
                    {
                        // Length -1 marks a folder. Each folder entry is added before recursing
                        // into it, so every folder appears before its subfolders.
                        FilePairing pair = new FilePairing(sourceDirPathName, targetDirPathName, dInfo.Attributes, -1);
                        LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format(@"    Add {0}", pair.SourcePathName));
                        LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format(@"     => {0}", pair.TargetPathName));
                        list.Add(pair);
                    }

                    ScanRoot(dInfo.FullName, DestPathRoot, rule, AddDirPairing, ref list);
                }

            }
            catch (Exception e)
            {
                string msg = string.Format(@"RecoveryPartitionManager.ScanRoot");
                LogManager.LogException(msg, e);
            }

        }

        /// <summary>
        /// The folder of an image path such as BaseWimPathName, or "" when no image is named ("").
        /// </summary>
        public static string GetImageFolder(string imagePathName)
        {
            // Path.GetDirectoryName of "D:\Preload\install.swm" gives "D:\Preload".
            return (imagePathName == "") ? "" : Path.GetDirectoryName(imagePathName);
        }

        public static string BaseWimPathName
        {
            get
            {
                // Without a data root there is no image path.
                if (RecoveryPartitionManager.DataRootPath == "")
                {
                    return "";
                }

                string result, folder_name;
                INIParser rmini;
                
                // First try to use RM.ini
                if (File.Exists(string.Format(@"{0}\RM.ini", RecoveryPartitionManager.DataRootPath)))
                {
                    result = "";
                    folder_name = "";
                    rmini = new INIParser(string.Format(@"{0}\RM.ini", RecoveryPartitionManager.DataRootPath));
 try
 {
                    folder_name = rmini.Read("RecoveryImage", "FolderName");
}
catch (Exception e)
{
    // After a read failure folder_name stays "", which gives install.swm directly under the data
    // root.
    string msg = string.Format(@"fail to access to {0}\RM.ini", RecoveryPartitionManager.DataRootPath);
    LogManager.LogException(msg, e);

}
                    // DataRootPath already ends in a backslash, so the result holds a doubled
                    // separator, such as "D:\\Preload\install.swm".
                    result = string.Format(@"{0}\{1}\install.swm", RecoveryPartitionManager.DataRootPath, folder_name);

                    // Make sure install.swm exists
                    if (File.Exists(result))
                    {
                        return result;
                    }
                    else
                    {
                        return result;
                    }
                }
                
                // If there is no RM.ini, try preload path
                string tryPath =  string.Format(@"{0}preload\install.swm", RecoveryPartitionManager.DataRootPath);
                // Without RM.ini, preload is tried first, then RecoveryImage. The result is ""
                // when neither holds install.swm, and GetImageFolder then returns "" too.
                if (File.Exists(tryPath))
                {
                    return tryPath;
                }

                // If there is no preload path, try RecoveryImage path
                tryPath = string.Format(@"{0}RecoveryImage\install.swm", RecoveryPartitionManager.DataRootPath);
                if (File.Exists(tryPath))
                {
                    return tryPath;
                }

                // if there are no install.swm at any recorded path, return no found, and it should be bug
                return "";
            }
        }



        #endregion
    }
}
