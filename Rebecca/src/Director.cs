/*
 * Does the work behind each page: the menu's enable checks, the launchers of Windows' own tools,
 * and the workers that the pages run on a BackgroundWorker. Each worker takes what its page passes
 * in e.Argument and leaves what the page reads back in e.Result.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using Rebecca.Managers;

namespace Rebecca
{
    public static partial class Director
    {
        /// <summary>
        /// What a media-creation worker reports back in e.Result.
        /// </summary>
        public enum E_REPORT
        {
            SUCCESS = 0,
            FAIL_VERIFYING,
            FAIL_FINDING_DISK,
            FAIL_CREATING_PARTITION,
            FAIL_COPYING,
            FAIL_UPDATING_BOOTSECT,
            FAIL_PREPARING,
            FAIL_BURNING,
        }

        #region menu checks

        /// <summary>
        /// Windows' own reset tool is offered when it is installed.
        /// </summary>
        public static void Worker_IsMSSystemRefreshEnabled(object sender, DoWorkEventArgs e)
        {
            e.Result = File.Exists(ConfigManager.MicrosoftSystemRefresh.ExePath);
        }

        /// <summary>
        /// Restarting into system recovery needs a recovery partition holding the factory image and
        /// REAgentC to set the next boot.
        /// </summary>
        public static void Worker_IsSystemRecoveryEnabled(object sender, DoWorkEventArgs e)
        {
            e.Result = RecoveryPartitionManager.Exists && !Worker_IsNoRpImage() && File.Exists(ConfigManager.REAgentC.ExePath);
        }


        public static void Worker_IsMSSystemRestoreEnabled(object sender, DoWorkEventArgs e)
        {
            e.Result = File.Exists(ConfigManager.MicrosoftSystemRestore.ExePath);
        }

        public static void Worker_IsMSFileHistoryEnabled(object sender, DoWorkEventArgs e)
        {
            e.Result = File.Exists(ConfigManager.MicrosoftFileHistory.ExePath);
        }

        /// <summary>
        /// The maintenance panel is opened through control.exe, the program ConfigManager names for
        /// its control-panel entries.
        /// </summary>
        public static void Worker_IsComputerCheckupEnabled(object sender, DoWorkEventArgs e)
        {
            e.Result = File.Exists(ConfigManager.MicrosoftBackupAndRestore.ExePath);
        }

        /// <summary>
        /// As MenuPage offers the entry: a recovery partition with a full (not WIMBoot) image, and
        /// diskpart to remove it.
        /// </summary>
        public static void Worker_IsRemoveRPEnabled(object sender, DoWorkEventArgs e)
        {
            e.Result = RecoveryPartitionManager.Exists && !Worker_IsNoRpImage() && !Worker_IsWimBootImage()
                       && File.Exists(ConfigManager.Diskpart.ExePath);
        }

        public static void Worker_IsGetAssistanceEnabled(object sender, DoWorkEventArgs e)
        {
            e.Result = MachineManager.IsHPSupportAssistanceExisting;
        }

        public static void Worker_IsGetAssistanceShowing(object sender, DoWorkEventArgs e)
        {
            e.Result = MachineManager.IsHPSupportAssistanceExisting;
        }

        public static void Worker_IsContactInfoEnabled(object sender, DoWorkEventArgs e)
        {
            e.Result = ConfigManager.ContactHP.URL != "";
        }

        /// <summary>
        /// The maker's contact page is shown on the maker's own machines only.
        /// </summary>
        public static void Worker_IsContactInfoShowing(object sender, DoWorkEventArgs e)
        {
            try
            {
                e.Result = MachineManager.Manufacture == MachineManager.Manufacturers.HP;
            }
            catch (Exception ex)
            {
                LogManager.LogException("Director.Worker_IsContactInfoShowing", ex);
                e.Result = false;
            }
        }

        /// <summary>
        /// True when the recovery partition holds no factory image (install.swm) to restore from.
        /// </summary>
        public static bool Worker_IsNoRpImage()
        {
            string baseWim = RecoveryPartitionManager.BaseWimPathName;
            LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, string.Format("    BaseWimPathName = {0}", baseWim));
            return !File.Exists(baseWim);
        }

        /// <summary>
        /// True when the system runs from a WIMBoot image: the flag named by [FLAGS] WIMBOOT in the
        /// settings INI, below the system drive's root, exists.
        /// </summary>
        public static bool Worker_IsWimBootImage()
        {
            INIParser ini_config = new INIParser(Window1.CONFIG_FILE);
            return File.Exists(Path.GetPathRoot(Environment.SystemDirectory) + ini_config.Read("FLAGS", "WIMBOOT"));
        }

        /// <summary>
        /// System Restore is left out of the menu where its tool is not installed.
        /// </summary>
        public static bool Worker_DisableMSR()
        {
            return !File.Exists(ConfigManager.MicrosoftSystemRestore.ExePath);
        }
        #endregion

        #region launchers
        public static void Worker_RunMSSystemRefresh(object sender, DoWorkEventArgs e)
        {
            e.Result = RunProgram(ConfigManager.MicrosoftSystemRefresh.ExePath, ConfigManager.MicrosoftSystemRefresh.Arguments);
        }

        public static void Worker_RunMSSystemRestore(object sender, DoWorkEventArgs e)
        {
            e.Result = RunProgram(ConfigManager.MicrosoftSystemRestore.ExePath, "");
        }

        public static void Worker_RunMSPBR(object sender, DoWorkEventArgs e)
        {
            e.Result = RunProgram(ConfigManager.MicrosoftPBR.ExePath, "");
        }

        public static void Worker_RunMSFileHistory(object sender, DoWorkEventArgs e)
        {
            e.Result = RunProgram(ConfigManager.MicrosoftFileHistory.ExePath, ConfigManager.MicrosoftFileHistory.Arguments);
        }

        public static void Worker_RunMSBackupAndRestore(object sender, DoWorkEventArgs e)
        {
            e.Result = RunProgram(ConfigManager.MicrosoftBackupAndRestore.ExePath, ConfigManager.MicrosoftBackupAndRestore.Arguments);
        }

        /// <summary>
        /// Opens Windows' maintenance panel through control.exe, as the control-panel entries are.
        /// </summary>
        public static void Worker_RunComputerCheckup(object sender, DoWorkEventArgs e)
        {
            e.Result = RunProgram(ConfigManager.MicrosoftBackupAndRestore.ExePath, COMPUTER_CHECKUP_ARGUMENTS);
        }

        public static void Worker_RunHPGetAssistance(object sender, DoWorkEventArgs e)
        {
            e.Result = RunProgram(ConfigManager.HPSupportAssistant.ExePath, "");
        }

        public static void Worker_OpenContactHPWebsite(object sender, DoWorkEventArgs e)
        {
            e.Result = RunProgram(ConfigManager.ContactHP.URL, "");
        }

        /// <summary>
        /// control.exe arguments of the maintenance panel.
        /// </summary>
        private const string COMPUTER_CHECKUP_ARGUMENTS = "/name Microsoft.ActionCenter";

        /// <summary>
        /// Starts a program or opens a URL through the shell without waiting for it; false when it
        /// could not be started.
        /// </summary>
        private static bool RunProgram(string fileName, string arguments)
        {
            LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, string.Format("    [IN] fileName = {0}, arguments = {1}", fileName, arguments));
            try
            {
                ProcessStartInfo psi = new ProcessStartInfo(fileName, arguments);
                psi.UseShellExecute = true;
                Process.Start(psi);
                return true;
            }
            catch (Exception ex)
            {
                LogManager.LogException("Director.RunProgram", ex);
                return false;
            }
        }
        #endregion
    }
}
