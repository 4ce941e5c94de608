/*
 * Carries out disk preparation steps and answers device-change notifications. Most disk changes
 * are made by writing a short diskpart script to a temp file, running the configured diskpart
 * executable with output redirected, and judging the result by its exit code; BOOTSECT is run the
 * same way from the application's Tools folder. Disk and partition facts come from WMI classes,
 * reached through generated wrappers or ManagementObjectSearcher. A device notification is a raw
 * pointer: MediaArrival or MediaRemoved reads the volume unit mask and queues MediaChangedWrapper
 * on the current thread's dispatcher. MediaChanged then resolves the letter, drive type and disc
 * type through GetDeviceInfo and queues the caller's handler with them.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using System.Management;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using BurnLibrary.Manager;
using BurnLibrary.Info;
using ROOT.CIMV2.Win32;
using Microsoft.Win32;
using System.Windows.Threading;
using System.Collections.Generic;
 
using Rebecca.Units;

namespace Rebecca.Managers
{
    /// <summary>
    /// Every method is static and the class holds no fields, so calls share no state beyond the
    /// temp files each one creates and deletes.
    /// </summary>
    class DiskManager
    {
        // http://msdn.microsoft.com/en-us/library/aa363246(v=vs.85).aspx
        private const int DBT_DEVTYP_VOLUME = 0x0002; // logical volume
 
        /// <summary>
        /// Sequential layout mirrors the native header at the start of every device-broadcast
        /// block; only dbch_devicetype is read, to decide whether the block can be treated as a
        /// volume record.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct DEV_BROADCAST_HDR
        {
            public uint dbch_size;
            public uint dbch_devicetype;
            public uint dbch_reserved;
        }
 
        /// <summary>
        /// The first three fields repeat the header layout, so a pointer to the same block can be
        /// cast to either struct and the header fields line up.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct DEV_BROADCAST_VOLUME
        {
            public uint dbcv_size;
            public uint dbcv_devicetype;
            public uint dbcv_reserved;
            /// <summary>
            /// Holds one bit per drive letter, bit 0 for A; for example 0x10 (bit 4) stands for
            /// drive E.
            /// </summary>
            public uint dbcv_unitmask;
            public uint dbcv_flags;
        }
 

        /// <summary>
        /// Sets the drive type from DriveInfo and, for an optical drive only, asks the burn library
        /// for the disc type. driveLetter is expected as a bare letter such as "E", because the
        /// recorder lookup appends ":\" itself. Every failure, logged or not, leaves DiscType at
        /// NONE, and IsArrival is not read.
        /// </summary>
        public static void GetDeviceInfoByLetter(string driveLetter, bool IsArrival, out DriveType DriveType, out DISC_TYPE DiscType)
        {
            // Defaults are set first so both out parameters hold a value on every path out of the
            // switch.
            DriveType = DriveType.Unknown;
            DiscType = DISC_TYPE.NONE;

            DriveInfo di = new DriveInfo(driveLetter);
            DriveType = di.DriveType;

            switch (DriveType)
            {
                case DriveType.CDRom:
                    List<RecorderInfo> recorders;
                    RecorderManager.GetRecorderInfoList(out recorders);
                    // The recorder list stores letters with a trailing root, so "E" is compared as
                    // "E:\".
                    var queryRecorders = recorders.Where(info => info.DriveLetter == string.Format(@"{0}:\", driveLetter));
                    // Exactly one recorder must match; no match or several matches is logged as
                    // critical and ends the case with DiscType still NONE.
                    if (queryRecorders.Count() != 1)
                    {
                        string errMsg = string.Format("queryRecorders.Count = {0}", queryRecorders.Count());
                        LogManager.LogMsg(LogManager.E_LEVEL.CRITICAL, errMsg);
                        break;
                    }

                    int hr;
                    bool isRecorderAvailable = false;
                    // Only the return code hr decides whether to go on; a non-zero hr ends the
                    // case silently, and the isRecorderAvailable and isDiscInserted values are not
                    // consulted.
                    hr = RecorderManager.IsRecorderAvailable(driveLetter, out isRecorderAvailable);
                    if (hr != 0)
                    {
                        break;
                    }

                    bool isDiscInserted = false;
                    hr = RecorderManager.IsDiscInserted(driveLetter, out isDiscInserted);
                    if (hr != 0)
                    {
                        break;
                    }

                    DiscInfo discInfo = null;
                    hr = DiscManager.GetDiscInfo(driveLetter, out discInfo);
                    if (hr != 0)
                    {
                        break;
                    }
                    // A zero hr with a null DiscInfo is logged separately, since the type cannot
                    // be read from it.
                    if (discInfo == null)
                    {
                        string errMsg = string.Format("DiscInfo is null.");
                        LogManager.LogMsg(LogManager.E_LEVEL.CRITICAL, errMsg);
                        break;
                    }

                    DiscType = discInfo.Type;

                    break;
                // Removable drives, like every type other than CDRom, report only DriveType.
                case DriveType.Removable:
                    break;
                default:
                    break;
            }

            return;
        }

        /// <summary>
        /// Same lookup as GetDeviceInfoByLetter, but it starts from a device-broadcast unit mask.
        /// ConvertToDriveLetter turns the mask into the letter of its lowest set bit, so a mask of
        /// 0x10 gives DriveLetter "E". MediaChanged uses the out values to build its notification.
        /// </summary>
        public static void GetDeviceInfo(uint driveLetterMask, bool IsArrival, out string DriveLetter, out DriveType DriveType, out DISC_TYPE DiscType)
        {
            DriveLetter = "";
            DriveType = DriveType.Unknown;
            DiscType = DISC_TYPE.NONE;

            string driveLetter = ConvertToDriveLetter(driveLetterMask);
            DriveLetter = driveLetter;

            // DriveInfo accepts the bare letter "E" as a drive name.
            DriveInfo di = new DriveInfo(DriveLetter);
            DriveType = di.DriveType;

            switch (DriveType)
            {
                case DriveType.Removable:
                    break;

                case DriveType.CDRom:
                    List<RecorderInfo> recorders;
                    RecorderManager.GetRecorderInfoList(out recorders);
                    var queryRecorders = recorders.Where(info => info.DriveLetter == string.Format(@"{0}:\", driveLetter));
                    // As in GetDeviceInfoByLetter, zero or duplicate matches are logged as
                    // critical and leave DiscType at NONE; only the message text differs.
                    if (queryRecorders.Count() != 1)
                    {
                        string errMsg = string.Format("Director::Worker_CreateRecoveryDisk: queryRecorders.Count = {0}", queryRecorders.Count());
                        LogManager.LogMsg(LogManager.E_LEVEL.CRITICAL, errMsg);
                        break;
                    }
                    {
                        int hr;
                        bool isRecorderAvailable = false;
                        hr = RecorderManager.IsRecorderAvailable(driveLetter, out isRecorderAvailable);
                        if (hr != 0)
                        {
                            break;
                        }

                        bool isDiscInserted = false;
                        hr = RecorderManager.IsDiscInserted(driveLetter, out isDiscInserted);
                        if (hr != 0)
                        {
                            break;
                        }

                        DiscInfo discInfo = null;
                        hr = DiscManager.GetDiscInfo(driveLetter, out discInfo);
                        if (hr != 0)
                        {
                            break;
                        }
                        if (discInfo == null)
                        {
                            string errMsg = string.Format("DiscInfo is null.");
                            LogManager.LogMsg(LogManager.E_LEVEL.CRITICAL, errMsg);
                            // Returning here ends the method with DiscType at NONE, the same
                            // outcome a break would give, since nothing after the switch changes
                            // the out values.
                            return;
                        }

                        DiscType = discInfo.Type;
                    }
                    break;

                default:
                    break;
            }

            return;
        }

        /// <summary>
        /// Deletes partition 1 of disk DiskID by running a three-line diskpart script; the Override
        /// keyword lets diskpart delete the partition whatever its type. Returns true only when
        /// diskpart exits with 0. A non-zero exit code or any other exception is logged and turned
        /// into false.
        /// </summary>
        public static bool DeleteUSBDrivePartition(int DiskID)
        {
            LogManager.NewLine();
            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format("--- start ---"));
            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format("    [IN] DiskID = {0}", DiskID));

            // GetTempFileName creates an empty file and returns its path, so OpenOrCreate below
            // opens that existing file and no new one is made.
            string tempScript = Path.GetTempFileName();

            try
            {
                // Write script
                {
                    // A failure while writing the script is logged here, and the method then goes
                    // on to launch diskpart on the temp file as it stands.
                    try
                    {
                        StreamWriter sw = new StreamWriter(File.Open(tempScript, FileMode.OpenOrCreate));

                        sw.WriteLine(string.Format("Sel Disk {0}", DiskID));
                        sw.WriteLine(string.Format("Sel Part 1"));
                        sw.WriteLine(string.Format("Del Part Override"));

                        sw.Close();
                    }
                    catch (Exception e)
                    {
                        string strMsg = string.Format("DiskManager.DeleteUSBDrivePartition");
                        LogManager.LogException(strMsg, e);
                    }
                }

                ProcessStartInfo psi = new ProcessStartInfo();
                psi.FileName = ConfigManager.Diskpart.ExePath;
                // /s makes diskpart run the script file; the path is quoted in case the temp
                // folder contains spaces.
                psi.Arguments = string.Format("/s \"{0}\"", tempScript);
                // UseShellExecute must be false for RedirectStandardOutput to work.
                psi.UseShellExecute = false;
                psi.RedirectStandardOutput = true;
                psi.WindowStyle = ProcessWindowStyle.Hidden;
                psi.CreateNoWindow = true;

                LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format("    Delete disk partition start"));

                Process process = new Process();
                process.StartInfo = psi;
                process.Start();

                // All output is read before WaitForExit; waiting first could deadlock if diskpart
                // filled the pipe buffer and blocked on writing.
                string output = process.StandardOutput.ReadToEnd();

                process.WaitForExit();

                // ExitCode is read before Close, because Close releases the process resources that
                // ExitCode needs.
                int exitCode = process.ExitCode;
                process.Close();

                LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, output);
                LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format("    Delete disk partition complete"));
                LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format("    ExitCode = {0}", exitCode));

                if (exitCode != 0)
                {
                    // Thrown only to reach the outer catch, which logs the message and returns
                    // false.
                    throw new Exception("Fail to delete flash drive partition.");
                }
            }
            catch (Exception e)
            {
                string strMsg = string.Format("DiskManager.DeleteUSBDrivePartition");
                LogManager.LogException(strMsg, e);
                
                return false;
            }
            finally
            {
                // The finally block runs on both the success and failure paths, so the script is
                // removed and the end marker logged either way.
                if (File.Exists(tempScript))
                {
                    File.Delete(tempScript);
                }

                LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format("--- end ---"));
            }

            return true;
        }

        /// <summary>
        /// Runs diskpart's Clean on disk DiskID, which removes all partition information from that
        /// disk. It follows the same write-run-check pattern as DeleteUSBDrivePartition: true only
        /// on exit code 0, and the temp script is deleted in finally.
        /// </summary>
        public static bool CleanUSBDrive(int DiskID)
        {
            LogManager.NewLine();
            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format("--- start ---"));
            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format("    [IN] DiskID = {0}", DiskID));

            string tempScript = Path.GetTempFileName();

            try
            {
                // Write script
                {
                    // As in DeleteUSBDrivePartition, a write failure is logged and diskpart is
                    // still started with the temp file.
                    try
                    {
                        StreamWriter sw = new StreamWriter(File.Open(tempScript, FileMode.OpenOrCreate));

                        sw.WriteLine(string.Format("Sel Disk {0}", DiskID));
                        sw.WriteLine(string.Format("Clean"));

                        sw.Close();
                    }
                    catch (Exception e)
                    {
                        string strMsg = string.Format("DiskManager.CleanUSBDrive");
                        LogManager.LogException(strMsg, e);
                    }
                }

                ProcessStartInfo psi = new ProcessStartInfo();
                psi.FileName = ConfigManager.Diskpart.ExePath;
                psi.Arguments = string.Format("/s \"{0}\"", tempScript);
                psi.UseShellExecute = false;
                psi.RedirectStandardOutput = true;
                psi.WindowStyle = ProcessWindowStyle.Hidden;
                psi.CreateNoWindow = true;

                LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format("    Clean disk start"));

                Process process = new Process();
                process.StartInfo = psi;
                process.Start();

                string output = process.StandardOutput.ReadToEnd();

                process.WaitForExit();

                int exitCode = process.ExitCode;
                process.Close();

                LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, output);
                LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format("    Clean disk complete"));
                LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format("    ExitCode = {0}", exitCode));

                if (exitCode != 0)
                {
                    // The outer catch turns this into a logged false result.
                    throw new Exception("Fail to clean flash drive.");
                }
            }
            catch (Exception e)
            {
                string strMsg = string.Format("DiskManager.CleanUSBDrive");
                LogManager.LogException(strMsg, e);

                return false;
            }
            finally
            {
                if (File.Exists(tempScript))
                {
                    File.Delete(tempScript);
                }

                LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format("--- end ---"));
            }

            return true;
        }

        /// <summary>
        /// Works out a partition size from the disk capacity and passes it to the overload. The
        /// size is capped at 32 * 1024 = 32768 MB. If GetDiskInfo finds no matching disk, the size
        /// stays -1, which the overload reads as "no size given". GetDiskInfo is called outside any
        /// try, so a WMI exception there reaches the caller.
        /// </summary>
        public static bool Worker_CreateActivePartition(BackgroundWorker worker, int DiskID)
        {
            long diskCapacity;
            long diskCapacityMB = -1;
            if (GetDiskInfo(DiskID, out diskCapacity))
            {
                // Integer division truncates at each step: 8,000,000,000 bytes gives 7,812,500 KB
                // and then 7629 MB.
                diskCapacityMB = diskCapacity / 1024 / 1024;
                // For example, a 64,000,000,000-byte disk gives 61035 MB, which is cut to 32768,
                // while 7629 MB passes through unchanged.
                if (diskCapacityMB > 32 * 1024)
                {
                    diskCapacityMB = 32 * 1024;
                }
            }
            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format("  DiskID = {0}, diskCapacityMB= {1}", DiskID, diskCapacityMB));

            return Worker_CreateActivePartition(worker, DiskID, diskCapacityMB);
        }

        /// <summary>
        /// Prepares disk DiskID as a single active FAT32 primary partition in at most two diskpart
        /// runs. The first run cleans, creates the partition, marks it active, quick-formats it and
        /// reassigns the drive letter. If that run exits non-zero, a second run adds an extra CLEAN
        /// and does a full format. Returns true on the first zero exit code, and false if both runs
        /// fail or an exception occurs.
        /// </summary>
        public static bool Worker_CreateActivePartition(BackgroundWorker worker, int DiskID, long PartitionSizeInMB)
        {
            LogManager.NewLine();
            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format("--- start ---"));
            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format("    [IN] DiskID = {0}", DiskID));
            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format("    [IN] PartitionSizeInMB = {0}", PartitionSizeInMB));


            string strScriptFilePath = Path.GetTempFileName();

            try
            {
                // Repeat until no error
                for (int i_time = 0; i_time < 2; i_time++)
                {
                    // Write script
                    {
                        // After the first run the script is deleted, so on the retry OpenOrCreate
                        // creates the file afresh instead of writing over a longer old script.
                        StreamWriter sw = new StreamWriter(File.Open(strScriptFilePath, FileMode.OpenOrCreate));

                        sw.WriteLine(string.Format("Sel Disk {0}", DiskID));
                        // On the retry, CLEAN is written twice in a row before the partition is
                        // created.
                        if (i_time != 0)
                        {
                            sw.WriteLine(string.Format("CLEAN"));
                        }
                        // -1 comes from the other overload when no capacity was found; "Create
                        // Partition Primary" without a size then uses all available space.
                        if (PartitionSizeInMB == -1)
                        {
                            sw.WriteLine(string.Format("CLEAN"));
                            sw.WriteLine(string.Format("Create Partition Primary"));
                        }
                        else
                        {
                            sw.WriteLine(string.Format("CLEAN"));
                            sw.WriteLine(string.Format("Create Partition Primary Size={0}", PartitionSizeInMB));
                        }
                        sw.WriteLine(string.Format("Sel Part 1"));
                        sw.WriteLine(string.Format("Active"));
                        // A quick format is tried first; the slower full format is used only on
                        // the retry.
                        if (i_time == 0)
                        {
                            sw.WriteLine(string.Format("FORMAT FS=FAT32 QUICK"));
                        }
                        else if (i_time == 1)
                        {
                            sw.WriteLine(string.Format("FORMAT FS=FAT32"));
                        }
                        // noerr lets the script go on if removing a letter fails, and Assign then
                        // gives the volume a drive letter.
                        sw.WriteLine(string.Format("Remove noerr"));
                        sw.WriteLine(string.Format("Assign"));

                        sw.Close();
                    }

                    ProcessStartInfo psi = new ProcessStartInfo();
                    psi.FileName = ConfigManager.Diskpart.ExePath;
                    psi.Arguments = string.Format("/s \"{0}\"", strScriptFilePath);
                    psi.UseShellExecute = false;
                    psi.RedirectStandardOutput = true;
                    psi.WindowStyle = ProcessWindowStyle.Hidden;
                    psi.CreateNoWindow = true;

                    // If the script file is missing, the method returns false without starting
                    // diskpart; the finally block still logs the end marker.
                    if (!File.Exists(strScriptFilePath))
                    {
                        LogManager.LogMsg(LogManager.E_LEVEL.CRITICAL, string.Format("File \"{0}\" is not existing.", strScriptFilePath));
                        return false;
                    }
  

                    LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format("    Create partition start"));

                    Process process = new Process();
                    process.StartInfo = psi;
                    process.Start();

                    string line;
                    string prevLine = "";
                    // Output is read line by line so progress can be reported while diskpart is
                    // still running; draining the pipe this way also keeps diskpart from blocking
                    // before WaitForExit.
                    while ((line = process.StandardOutput.ReadLine()) != null)
                    {
                        // A line equal to the one just before it is skipped for both logging and
                        // progress; prevLine changes only when a new line is seen.
                        if (line == prevLine)
                        {
                            continue;
                        }

                        LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, line);

                        // Only the progress lines ("  10 percent completed") start with a number.
                        string strNumber = Regex.Match(line, @"^\s*(\d+)\s").Groups[1].Value;

                        int percentage;
                        // Lines without a leading number give an empty group, TryParse fails and
                        // nothing is reported; "  10 percent completed" gives "10" and reports 10.
                        if (int.TryParse(strNumber, out percentage))
                        {
                            // With a null worker, progress lines are only logged.
                            if (worker != null)
                            {
                                ProgressInfo progress = new ProgressInfo(PROGRESS_STAGE.CREATE_ACTIVE_PARTITION);
                                progress.Percentage = (double)percentage;
                                // BackgroundWorker.ReportProgress throws InvalidOperationException
                                // when the worker does not have WorkerReportsProgress set; that
                                // exception ends both attempts through the catch below.
                                worker.ReportProgress(percentage, progress);
                            }
                        };

                        prevLine = line;
                    }

                    process.WaitForExit();
                    int exitCode = process.ExitCode;
                    process.Close();

                    LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format("    Create partition complete"));
                    LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format("      exitCode = {0}", exitCode));

                    if (File.Exists(strScriptFilePath))
                    {
                        File.Delete(strScriptFilePath);
                    }

                    // A zero exit code ends the method at once; a non-zero code falls through to
                    // the next pass, or out of the loop after the second.
                    if (exitCode == 0)
                    {
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                string strMsg = string.Format("DiskManager.Worker_CreateActivePartition");
                LogManager.LogException(strMsg, e);

                // On an exception the worker is sent a percentage of -1 alongside the false
                // result.
                if (worker != null)
                {
                    ProgressInfo progress = new ProgressInfo(PROGRESS_STAGE.CREATE_ACTIVE_PARTITION);
                    progress.Percentage = -1;
                    worker.ReportProgress(-1, progress);
                }

                return false;
            }
            finally
            {
                LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format("--- end ---"));
            }

            // Reached when both runs exit non-zero; in that case no -1 progress is sent.
            return false;
        }

        /// <summary>
        /// Removes the drive letter of the given volume through diskpart. The exit code is only
        /// logged, so the result is false only when an exception is thrown; the worker parameter is
        /// not used. The temp script is deleted in finally.
        /// </summary>
        public static bool RemoveDriveLetter(string DriveLetter, BackgroundWorker worker)
        {
            string tempScript = Path.GetTempFileName();

            try
            {
                // Write script
                {
                    StreamWriter sw = new StreamWriter(File.Open(tempScript, FileMode.OpenOrCreate));

                    // diskpart selects the volume by the DriveLetter text as given.
                    sw.WriteLine(string.Format("Sel Vol {0}", DriveLetter));
                    sw.WriteLine(string.Format("Remove"));

                    sw.Close();
                }

                ProcessStartInfo psi = new ProcessStartInfo();
                psi.FileName = ConfigManager.Diskpart.ExePath;
                psi.Arguments = string.Format("/s \"{0}\"", tempScript);
                psi.UseShellExecute = false;
                psi.RedirectStandardOutput = true;
                psi.WindowStyle = ProcessWindowStyle.Hidden;
                psi.CreateNoWindow = true;

                Process process = new Process();
                process.StartInfo = psi;
                process.Start();

                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();

                string line;
                while ((line = process.StandardOutput.ReadLine()) != null)
                {
                    LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, line);
                }

                int exitCode = process.ExitCode;
                process.Close();

                LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, output);
                LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format("      exitCode = {0}", exitCode));
            }
            catch (Exception e)
            {
                string strMsg = string.Format("DiskManager.RemoveDriveLetter");
                LogManager.LogException(strMsg, e);

                return false;
            }
            finally
            {
                if (File.Exists(tempScript))
                {
                    File.Delete(tempScript);
                }
            }

            return true;
        }

        /// <summary>
        /// Writes boot code to the volume by running BOOTSECT.EXE /NT60 from Tools\x86 or Tools\x64
        /// under the application's base directory. The folder is chosen from MachineManager.OSBit.
        /// Returns true only on exit code 0; any other OSBit value, a non-zero exit code or an
        /// exception returns false.
        /// </summary>
        public static bool UpdateBootSect(string driveLetter)
        {
            LogManager.NewLine();
            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format("--- start ---"));
            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format("    [IN] driveLetter = {0}", driveLetter));

            try
            {
                string strOSBit = "";
                switch (MachineManager.OSBit)
                {
                    case MachineManager.OSBits.x86:
                        strOSBit = "x86";
                        break;
                    case MachineManager.OSBits.x64:
                        strOSBit = "x64";
                        break;
                    default:
                        string strErrMsg = string.Format("UpdateBootSect - OSBit = {0}", strOSBit);
                        LogManager.LogMsg(LogManager.E_LEVEL.CRITICAL, strErrMsg);
                        return false;
                }

                ProcessStartInfo psi = new ProcessStartInfo();
                // BaseDirectory is joined directly, relying on the trailing separator it carries.
                psi.FileName = string.Format(@"{0}Tools\{1}\BOOTSECT.EXE", AppDomain.CurrentDomain.BaseDirectory, strOSBit);
                // Only the first character is used, so "E:\" and "E" both become "E:"; an empty
                // driveLetter throws and is caught as false.
                psi.Arguments = string.Format(@"/NT60 {0}:", driveLetter.Substring(0, 1));
                psi.UseShellExecute = false;
                psi.RedirectStandardOutput = true;
                psi.WindowStyle = ProcessWindowStyle.Hidden;
                psi.CreateNoWindow = true;

                LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format("    Update start"));

                Process process = new Process();
                process.StartInfo = psi;
                process.Start();

                // Output is read and thrown away so BOOTSECT cannot block on a full pipe before
                // WaitForExit.
                while (process.StandardOutput.ReadLine() != null)
                {
                    ;
                }

                process.WaitForExit();
                int exitCode = process.ExitCode;
                process.Close();

                LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format("    Update complete"));
                LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format("      ExitCode = {0}", exitCode));
                if (exitCode != 0)
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                string strMsg = string.Format("DiskManager.UpdateBootSect");
                LogManager.LogException(strMsg, e);

                return false;
            }

            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format("--- end ---"));

            return true;
        }

        /// <summary>
        /// Finds the Win32_DiskDrive instance for physical drive diskID and returns its Size in
        /// bytes. The result is true only if a match was found; otherwise capacity stays -1.
        /// MediaType is read only for the log, and there is no try, so WMI exceptions reach the
        /// caller.
        /// </summary>
        public static bool GetDiskInfo(int diskID, out long diskCapacity)
        {
            diskCapacity = -1;
            string mediaType = "";

            foreach (DiskDrive disk in DiskDrive.GetInstances())
            {
                // For diskID 2 the verbatim string gives
                // Win32_DiskDrive.DeviceID="\\\\.\\PHYSICALDRIVE2", the form in which WMI relative
                // paths escape backslashes.
                if (disk.Path.RelativePath != string.Format(@"Win32_DiskDrive.DeviceID=""\\\\.\\PHYSICALDRIVE{0}""", diskID))
                {
                    continue;
                }

                diskCapacity = Convert.ToInt64(disk.Size);
                LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format("    [SET] diskCapacity = {0}", diskCapacity));

                mediaType = disk.MediaType;
                LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format("    MediaType = {0}", mediaType));
            }

            return diskCapacity != -1;
        }

        /// <summary>
        /// Counts the partitions on the disk that holds the given drive letter.
        /// Win32_LogicalDiskToPartition maps the letter to its partition path, the disk number is
        /// parsed from that path, and every Win32_DiskPartition on that disk is counted.
        /// targetDriveLetter must be a bare letter such as "E". Exceptions are logged and give
        /// false.
        /// </summary>
        public static bool GetPartitionCounts(string targetDriveLetter, out int partCounts)
        {
            int diskID = -1;
            partCounts = 0;
 
            try
            {
                // Find diskID by drive letter
                string diskPartitionPath = "";
                // If several associations matched, the last one would win.
                foreach (LogicalDiskToPartition ldToPartition in LogicalDiskToPartition.GetInstances())
                {
                    if (ldToPartition.Dependent.RelativePath != string.Format("Win32_LogicalDisk.DeviceID=\"{0}:\"", targetDriveLetter))
                    {
                        continue;
                    }

                    diskPartitionPath = ldToPartition.Antecedent.RelativePath;
                }
                // No association for the letter returns false with partCounts still 0.
                if (diskPartitionPath == "")
                {
                    // Fail to find matched disk
                    LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format("    diskPartitionPath = null"));

                    return false;
                }
                // From: Win32_DiskPartition.DeviceID="Disk #2, Partition #0",StartingOffset="1048576"
                // To: Disk #2, Partition #0
                string[] words = diskPartitionPath.Split(new char[] { '=', ' ', '#', '\"', ',' }, StringSplitOptions.RemoveEmptyEntries);
                diskID = Convert.ToInt16(words[2]);
                Convert.ToInt16(words[4]);

                // Find partition counts of this disk
                foreach (DiskPartition diskPart in DiskPartition.GetInstances())
                {
                    string deviceID = diskPart.DeviceID;
                    string diskType = diskPart.Type;

                    // The trailing comma keeps "Disk #2," from matching "Disk #21, Partition #0",
                    // because "1" follows the "2" there.
                    string diskSection = string.Format(@"Disk #{0},", diskID);
                    if (deviceID.IndexOf(diskSection, StringComparison.OrdinalIgnoreCase) < 0)
                    {
                        // Fail to find matched disk
                        continue;
                    }

                    // Win32_DiskPartition.DeviceID="Disk #2, Partition #0"
                    partCounts = partCounts + 1;
                }
            }
            catch (Exception e)
            {
                string strMsg = string.Format("DiskManager.GetPartitionCounts");
                LogManager.LogException(strMsg, e);

                return false;
            }

            return true;
        }

        /// <summary>
        /// Gathers disk number, partition number, capacity and partition-style flags for a drive
        /// letter from the CIMV2 classes LogicalDiskToPartition, DiskPartition and LogicalDisk.
        /// Returns false if the letter has no partition association or an exception is thrown.
        /// Otherwise it returns true, even when the capacity lookup finds nothing and partCapacity
        /// stays -1.
        /// </summary>
        public static bool GetPartitionInfoW7(string targetDriveLetter, out int diskID, out int partID, out long partCapacity, out bool isDynamicDisk, out bool hasExtendedPartition)

        {
            diskID = -1;
            partID = -1;
            partCapacity = -1;
            isDynamicDisk = false;
            hasExtendedPartition = false;
            // Inputs of three characters or fewer, such as "E:\" (length 3) or "E:", are cut to
            // "E"; longer strings are used unchanged.
            if (targetDriveLetter.Length <= 3)
            {
                // Remove ":\"
                targetDriveLetter = targetDriveLetter.Substring(0, 1);
            }
 
            try
            {
                // Find diskID by drive letter
                string diskPartitionPath = "";
                foreach (LogicalDiskToPartition ldToPartition in LogicalDiskToPartition.GetInstances())
                {
                    if (ldToPartition.Dependent.RelativePath != string.Format("Win32_LogicalDisk.DeviceID=\"{0}:\"", targetDriveLetter))
                    {
                        continue;
                    }

                    diskPartitionPath = ldToPartition.Antecedent.RelativePath;
                }
                if (diskPartitionPath == "")
                {
                    // Fail to find matched disk
                    return false;
                }
                else
                {
                    // From: Win32_DiskPartition.DeviceID="Disk #2, Partition #0",StartingOffset="1048576"
                    // To: Disk #2, Partition #0
                    string[] words = diskPartitionPath.Split(new char[] { '=', ' ', '#', '\"', ',' }, StringSplitOptions.RemoveEmptyEntries);
                    // Same split as in GetPartitionCounts: "Disk #2, Partition #0" yields diskID 2
                    // and partID 0.
                    diskID = Convert.ToInt16(words[2]);
                    partID = Convert.ToInt16(words[4]);
                }

                // Find disk type
                foreach (DiskPartition diskPart in DiskPartition.GetInstances())
                {
                    string deviceID = diskPart.DeviceID;
                    string diskType = diskPart.Type;
                    // Any partition on the disk whose type contains "Extended w/Extended Int 13"
                    // sets hasExtendedPartition, whichever partition holds the target letter.
                    if (deviceID.StartsWith(string.Format("Disk #{0},", diskID)) && diskType.IndexOf("Extended w/Extended Int 13", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        // EBR and re-scan drive letter will probabaly cause this problem.
                        // Solution: Using diskpart.exe to find disk information
                        hasExtendedPartition = true;
                    }
                    else if (deviceID == string.Format("Disk #{0}, Partition #{1}", diskID, partID))
                    {
                        // Win32_DiskPartition.DeviceID="Disk #2, Partition #0"
                        if ((diskType == "Installable File System")                     // Basic disk & DVD-disc
                            || (diskType == "GPT: Basic Data"))                         // GPT + Basic Data
                        {
                            isDynamicDisk = false;
                        }
                        else
                        {
                            isDynamicDisk = true;
                        }
                    }
                }

                // Find partition capacity
                foreach (LogicalDisk ld in LogicalDisk.GetInstances())
                {
                    if (ld.DeviceID != string.Format("{0}:",targetDriveLetter))
                    {
                        continue;
                    }

                    // LogicalDisk.Size is in bytes, unlike the MB values used by the partition
                    // methods.
                    partCapacity = Convert.ToInt64(ld.Size);
                }
            }
            catch (Exception e)
            {
                string strMsg = string.Format("DiskManager.GetPartitionInfo");
                LogManager.LogException(strMsg, e);

                return false;
            }

            return true;
        }

        /// <summary>
        /// Looks up the same disk, partition and capacity values through the MSFT_Partition class
        /// in the root\Microsoft\Windows\Storage namespace. It returns true even when no partition
        /// carries the letter, leaving the -1 defaults. isDynamicDisk and hasExtendedPartition are
        /// never set beyond their false defaults. Only ManagementException is caught; it is shown
        /// in a message box.
        /// </summary>
        public static bool GetPartitionInfo(string targetDriveLetter, out int diskID, out int partID, out long partCapacity, out bool isDynamicDisk, out bool hasExtendedPartition)
        {
            diskID = -1;
            partID = -1;
            partCapacity = -1;
            isDynamicDisk = false;
            hasExtendedPartition = false;
            if (targetDriveLetter.Length <= 3)
            {
                // Remove ":\"
                targetDriveLetter = targetDriveLetter.Substring(0, 1);
            }

            try
            {
                var mgmtSearcher = new ManagementObjectSearcher(@"root\Microsoft\Windows\Storage", "SELECT * FROM MSFT_Partition");
                foreach (ManagementObject queryObj in mgmtSearcher.Get())
                {
                    // The partition's DriveLetter is turned to text and compared with the bare
                    // letter left by the trimming above.
                    var driveLetter = queryObj["DriveLetter"].ToString();
                    if (driveLetter != targetDriveLetter)
                    {
                        continue;
                    }

                    diskID = Convert.ToInt32(queryObj["DiskNumber"]);
                    partID = Convert.ToInt32(queryObj["PartitionNumber"]);
                    partCapacity = Convert.ToInt64(queryObj["Size"]);
                    // The first matching partition wins.
                    break;
                }
            }
            catch (ManagementException e)
            {
                MessageBox.Show("Fail to query WMI: " + e.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Parses diskpart-style size text into megabytes. For example, "32,208 MB" loses its
        /// comma, splits into ["32208", "MB"] and gives 32208, while "30 GB" gives 30 * 1024 =
        /// 30720. Any other unit, word count or number form, such as "29.8 GB", leaves size at -1
        /// yet still returns true; false comes only from an exception.
        /// </summary>
        private static bool ConvertStringToDiskSize(string str, out long size)
        {
            size = -1;
            try
            {
                // trim
                str = str.Trim();
                // remove ","
                str = str.Replace(",", "");
                // ["32,208", "MB"]
                string[] words = str.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 2)
                {
                    if (words[1] == "GB")
                    {
                        if (long.TryParse(words[0], out size))
                        {
                            // GB to MB
                            size = size * 1024;
                        }
                        else
                        {
                            size = -1;
                        }
                    }
                    else if (words[1] == "MB")
                    {
                        if (!long.TryParse(words[0], out size))
                        {
                            size = -1;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                string strMsg = string.Format("DiskManager.ConvertStringToDiskSize");
                LogManager.LogException(strMsg, e);

                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds the unit-mask bit for an uppercase drive letter as 2 to the power of its offset
        /// from 'A'; 'E' has index 4 and gives 16 (0x10).
        /// </summary>
        public static uint ConvertToUnitMask(char drvLetter)
        {
            uint drvIndex = (uint)(drvLetter - 'A');
            uint unitMask = (uint)Math.Pow(2, drvIndex);

            return unitMask;
        }

        /// <summary>
        /// Returns the letter of the lowest set bit. Mask 0x14 is even twice, becoming 0xA and then
        /// 0x5, and odd at i = 2, so only "C" is returned even though E is also set. A mask of 0
        /// runs all 26 steps and yields the character after 'Z'.
        /// </summary>
        private static string ConvertToDriveLetter(uint unitmask)
        {
            int i;
            for (i = 0; i < 26; ++i)
            {
                if ((unitmask % 2) == 1)
                {
                    break;
                }
                
                unitmask = unitmask / 2;
            }
            string ret = char.ConvertFromUtf32((int)'A' + i);

            return ret;
        }
 
        /// <summary>
        /// ptr must point to a device-broadcast block, as passed with a device-change message. The
        /// header is read first, and the volume struct only when the type is a volume; any other
        /// device type returns 0.
        /// </summary>
        public static uint GetDriveLetterMask(IntPtr ptr)
        {
            uint ret = 0;
 
            unsafe
            {
                DEV_BROADCAST_HDR* pHdr = (DEV_BROADCAST_HDR*)ptr.ToPointer();
                if (pHdr->dbch_devicetype == DBT_DEVTYP_VOLUME)
                {
                    DEV_BROADCAST_VOLUME* pVol = (DEV_BROADCAST_VOLUME*)ptr.ToPointer();
                    ret = pVol->dbcv_unitmask;
                }
            }

            return ret;
        }

        /// <summary>
        /// Reads the unit mask the same way as GetDriveLetterMask (0 for non-volume blocks). It
        /// queues [mask, true, PostEvent] for MediaChangedWrapper on the calling thread's
        /// dispatcher, so the device lookup runs after the current handler returns and not inside
        /// it.
        /// </summary>
        public static void MediaArrival(IntPtr ptr, EventHandler PostEvent)
        {
            uint uMask = 0;

            unsafe
            {
                DEV_BROADCAST_HDR* pHdr = (DEV_BROADCAST_HDR*)ptr.ToPointer();
                if (pHdr->dbch_devicetype == DBT_DEVTYP_VOLUME)
                {
                    DEV_BROADCAST_VOLUME* pVol = (DEV_BROADCAST_VOLUME*)ptr.ToPointer();
                    uMask = pVol->dbcv_unitmask;
                }
            }

            List<Object> objList = new List<object>();
            objList.Add(uMask);
            objList.Add(true);
            objList.Add(PostEvent);
            // The object array fills the EventHandler parameters, so objList arrives as the sender
            // argument and the EventArgs is null.
            Dispatcher.CurrentDispatcher.BeginInvoke(new EventHandler(MediaChangedWrapper), new object[] { objList, null });
        }

        /// <summary>
        /// Same as MediaArrival except that the queued flag is false, which MediaChanged passes on
        /// as IsArrival.
        /// </summary>
        public static void MediaRemoved(IntPtr ptr, EventHandler PostEvent)
        {
            uint uMask = 0;
  
            unsafe
            {
                DEV_BROADCAST_HDR* pHdr = (DEV_BROADCAST_HDR*)ptr.ToPointer();
                if (pHdr->dbch_devicetype == DBT_DEVTYP_VOLUME)
                {
                    DEV_BROADCAST_VOLUME* pVol = (DEV_BROADCAST_VOLUME*)ptr.ToPointer();
                    uMask = pVol->dbcv_unitmask;
                }
            }

            List<Object> objList = new List<object>();
            objList.Add(uMask);
            objList.Add(false);
            objList.Add(PostEvent);
            Dispatcher.CurrentDispatcher.BeginInvoke(new EventHandler(MediaChangedWrapper), new object[] { objList, null });
        }

        /// <summary>
        /// Unpacks the list by position, so the order mask, flag, handler must match the lists
        /// built in MediaArrival and MediaRemoved; a different order would fail the casts.
        /// </summary>
        private static void MediaChangedWrapper(object obj, EventArgs args)
        {
            List<Object> objList = (List<object>)obj;

            uint uMask = (uint)objList[0];
            bool IsArrival = (bool)objList[1];
            EventHandler postEvent = (EventHandler)objList[2];
            MediaChanged(uMask, IsArrival, postEvent);
        }

        /// <summary>
        /// Returns the uppercase first character of the Drive value of the last Win32_CDROMDrive
        /// reporting MediaLoaded as true. A space (char 32) is returned when no drive has media or
        /// when a WMI error occurs; the error is also shown in a message box.
        /// </summary>
        public static char GetExistMediaODD()
        {
            char drvLetter = (char)32;
            try
            {
                System.Management.ManagementObjectSearcher query = new System.Management.ManagementObjectSearcher("root\\CIMV2",
                    "SELECT * FROM Win32_CDROMDrive");

                if (query != null)
                {
                    System.Management.ManagementObjectCollection queryCollection = query.Get();
                    foreach (System.Management.ManagementObject mo in queryCollection)
                    {
                        if (mo["MediaLoaded"].ToString().ToUpper() == "TRUE")
                        {
                            drvLetter = mo["Drive"].ToString().ToUpper().ToCharArray()[0];
                        }
                    }
                }
            }
            catch (System.Management.ManagementException e)
            {
                System.Windows.MessageBox.Show("An error occurred while querying for WMI data: " + e.Message);
            }

            return drvLetter;
        }

        /// <summary>
        /// Resolves letter, drive type and disc type from the mask and then queues PostEvent on the
        /// current dispatcher. The handler receives [letter, DriveType, DISC_TYPE, IsArrival] as
        /// its sender and must unpack them in that order. GetDeviceInfo runs even when PostEvent is
        /// null; only the notification is skipped.
        /// </summary>
        private static void MediaChanged(uint driveLetterMask, bool IsArrival, EventHandler PostEvent)
        {
            string DriveLetter;
            System.IO.DriveType DriveType;
            DISC_TYPE DiscType;
            GetDeviceInfo(driveLetterMask, IsArrival, out DriveLetter, out DriveType, out DiscType);

            if (PostEvent == null)
            {
                return;
            }

            List<Object> objList = new List<object>();
            objList.Add(DriveLetter);
            objList.Add(DriveType);
            objList.Add(DiscType);
            objList.Add(IsArrival);
            EventHandler EH = PostEvent;
            Dispatcher.CurrentDispatcher.BeginInvoke(EH, new object[] { objList, null });
        }
    }
}
