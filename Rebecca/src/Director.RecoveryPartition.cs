/*
 * Removes the recovery partition(s) for RemovingRPPage. Windows RE is first moved off the
 * partitions with REAgentC where it is enabled, then diskpart deletes the tool partition (and the
 * data partition when there is a second one), gives the space back to the system volume, and
 * Windows RE is enabled again on the system volume. Also the non-UI steps of the restart into
 * system recovery that Window1 runs: the upgrade check, the next boot and the restart.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using Rebecca.Managers;

namespace Rebecca
{
    public static partial class Director
    {
        /// <summary>
        /// e.Result = true when every recovery partition was removed.
        /// </summary>
        public static void Worker_RemoveRecoveryPartition(object sender, DoWorkEventArgs e)
        {
            LogManager.NewLine();
            LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, "--- start ---");
            e.Result = false;
            try
            {
                if (!RecoveryPartitionManager.Exists)
                {
                    LogManager.LogMsg(LogManager.E_LEVEL.CRITICAL, "No recovery partition to remove.");
                    return;
                }

                List<string> roots = new List<string>();
                roots.Add(RecoveryPartitionManager.ToolRootPath);
                if (RecoveryPartitionManager.Has2ndRecoveryPartition)
                {
                    roots.Add(RecoveryPartitionManager.DataRootPath);
                }

                List<KeyValuePair<int, int>> partitions = new List<KeyValuePair<int, int>>();
                foreach (string root in roots)
                {
                    int diskID, partID;
                    long partCapacity;
                    bool isDynamicDisk, hasExtendedPartition;
                    if (!DiskManager.GetPartitionInfo(root, out diskID, out partID, out partCapacity, out isDynamicDisk, out hasExtendedPartition) || diskID < 0)
                    {
                        LogManager.LogMsg(LogManager.E_LEVEL.CRITICAL, string.Format("No partition found for {0}", root));
                        return;
                    }
                    partitions.Add(new KeyValuePair<int, int>(diskID, partID));
                }

                // Windows RE is moved to the system volume before its partition goes.
                bool winRE = RecoveryPartitionManager.ExistsPartWinRE;
                if (winRE)
                {
                    RunTool(ConfigManager.REAgentC.ExePath, "/disable", out _);
                }

                string script = Path.GetTempFileName();
                try
                {
                    File.WriteAllLines(script, GetRemoveRPScript(partitions, Path.GetPathRoot(Environment.SystemDirectory)));
                    int exitCode;
                    RunTool(ConfigManager.Diskpart.ExePath, string.Format("/s \"{0}\"", script), out exitCode);
                    e.Result = exitCode == 0;
                }
                finally
                {
                    File.Delete(script);
                }

                if (winRE)
                {
                    RunTool(ConfigManager.REAgentC.ExePath, "/enable", out _);
                }
            }
            catch (Exception ex)
            {
                LogManager.LogException("Director.Worker_RemoveRecoveryPartition", ex);
            }
            finally
            {
                LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, string.Format("    [RETURN] {0}", e.Result));
                LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, "--- end ---");
            }
        }

        /// <summary>
        /// The diskpart script that deletes the given (disk, partition) pairs and extends the system
        /// volume into the freed space. Partitions of a disk are deleted from the highest number
        /// down, so deleting one never renumbers another still to be deleted.
        /// </summary>
        internal static List<string> GetRemoveRPScript(List<KeyValuePair<int, int>> partitions, string systemRoot)
        {
            List<KeyValuePair<int, int>> ordered = new List<KeyValuePair<int, int>>(partitions);
            ordered.Sort((a, b) => a.Key != b.Key ? a.Key.CompareTo(b.Key) : b.Value.CompareTo(a.Value));

            List<string> lines = new List<string>();
            foreach (KeyValuePair<int, int> partition in ordered)
            {
                lines.Add(string.Format("Sel Disk {0}", partition.Key));
                lines.Add(string.Format("Sel Part {0}", partition.Value));
                lines.Add("Del Part Override");
            }
            lines.Add(string.Format("Sel Vol {0}", systemRoot.Substring(0, 1)));
            lines.Add("Extend");
            return lines;
        }

        /// <summary>
        /// True when the installed Windows edition (MachineManager.OSEdition) differs from the
        /// edition of the factory image in the recovery partition, as Dism reports it (English labels).
        /// </summary>
        public static bool IsSystemUpgraded()
        {
            string installedEdition = MachineManager.OSEdition;
            string imagePathName = RecoveryPartitionManager.BaseWimPathName;
            if (installedEdition == "" || imagePathName == "")
            {
                return false;
            }

            int exitCode;
            string imageEdition = GetEdition(RunTool(ConfigManager.Dism.ExePath, string.Format("/English /Get-WimInfo /WimFile:\"{0}\" /Index:1", imagePathName), out exitCode));
            LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, string.Format("Installed edition = {0}, image edition = {1}", installedEdition, imageEdition));
            return imageEdition != "" && !string.Equals(imageEdition, installedEdition, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The value of the "Edition : X" line of Dism's image information, or "" without one.
        /// </summary>
        internal static string GetEdition(string dismOutput)
        {
            string edition = "";
            foreach (string line in dismOutput.Split('\n'))
            {
                string[] pair = line.Split(new char[] { ':' }, 2);
                if (pair.Length == 2 && pair[0].Trim() == "Edition")
                {
                    edition = pair[1].Trim();
                }
            }
            return edition;
        }

        /// <summary>
        /// Sets the next boot into Windows RE on the recovery partition (REAgentC /boottore) and
        /// records it in MachineManager.NextBootFromRP; false when REAgentC fails.
        /// </summary>
        public static bool SetNextBootIntoRecovery()
        {
            int exitCode;
            RunTool(ConfigManager.REAgentC.ExePath, "/boottore", out exitCode);
            MachineManager.NextBootFromRP = exitCode == 0;
            return MachineManager.NextBootFromRP;
        }

        /// <summary>
        /// Restarts Windows at once.
        /// </summary>
        public static void RestartSystem()
        {
            int exitCode;
            RunTool(Path.Combine(Environment.SystemDirectory, "shutdown.exe"), "/r /t 0", out exitCode);
        }

        /// <summary>
        /// Runs a console tool hidden and returns its output; exitCode is -1 when it did not start.
        /// </summary>
        internal static string RunTool(string fileName, string arguments, out int exitCode)
        {
            LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, string.Format("    Command: {0} {1}", fileName, arguments));
            exitCode = -1;
            try
            {
                ProcessStartInfo psi = new ProcessStartInfo(fileName, arguments);
                psi.UseShellExecute = false;
                psi.RedirectStandardOutput = true;
                psi.CreateNoWindow = true;
                psi.WindowStyle = ProcessWindowStyle.Hidden;

                using (Process process = Process.Start(psi))
                {
                    string output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    exitCode = process.ExitCode;
                    LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, string.Format("    ExitCode = {0}", exitCode));
                    return output;
                }
            }
            catch (Exception ex)
            {
                LogManager.LogException("Director.RunTool", ex);
                return "";
            }
        }
    }
}
