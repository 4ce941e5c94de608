/*
 * Removes the recovery partition(s) for RemovingRPPage. Windows RE is first moved off the
 * partitions with REAgentC where it is enabled, then diskpart deletes the tool partition (and the
 * data partition when there is a second one), gives the space back to the system volume, and
 * Windows RE is enabled again on the system volume.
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
                    RunTool(ConfigManager.REAgentC.ExePath, "/disable");
                }

                string script = Path.GetTempFileName();
                try
                {
                    File.WriteAllLines(script, GetRemoveRPScript(partitions, Path.GetPathRoot(Environment.SystemDirectory)));
                    e.Result = RunTool(ConfigManager.Diskpart.ExePath, string.Format("/s \"{0}\"", script)) == 0;
                }
                finally
                {
                    File.Delete(script);
                }

                if (winRE)
                {
                    RunTool(ConfigManager.REAgentC.ExePath, "/enable");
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
        /// Runs a console tool hidden, logs its output and returns its exit code.
        /// </summary>
        private static int RunTool(string fileName, string arguments)
        {
            LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, string.Format("    Command: {0} {1}", fileName, arguments));

            ProcessStartInfo psi = new ProcessStartInfo(fileName, arguments);
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            psi.CreateNoWindow = true;
            psi.WindowStyle = ProcessWindowStyle.Hidden;

            using (Process process = Process.Start(psi))
            {
                LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, process.StandardOutput.ReadToEnd());
                process.WaitForExit();
                LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, string.Format("    ExitCode = {0}", process.ExitCode));
                return process.ExitCode;
            }
        }
    }
}
