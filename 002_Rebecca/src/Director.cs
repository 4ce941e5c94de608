/*
 * Does the work behind each page: the menu's enable checks, the launchers of Windows' own tools,
 * and the workers that the pages run on a BackgroundWorker. Each worker takes what its page passes
 * in e.Argument and leaves what the page reads back in e.Result.
 */
using System;
using System.ComponentModel;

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
        }

        #region menu checks
        public static void Worker_IsSoftwareReinstallEnabled(object sender, DoWorkEventArgs e) { }
        public static void Worker_IsMSSystemRefreshEnabled(object sender, DoWorkEventArgs e) { }
        public static void Worker_IsSystemRecoveryEnabled(object sender, DoWorkEventArgs e) { }
        public static void Worker_IsMSPBREnabled(object sender, DoWorkEventArgs e) { }
        public static void Worker_IsCreateRecoveryMediaEnabled(object sender, DoWorkEventArgs e) { }
        public static void Worker_IsMSSystemRestoreEnabled(object sender, DoWorkEventArgs e) { }
        public static void Worker_IsMSFileHistoryEnabled(object sender, DoWorkEventArgs e) { }
        public static void Worker_IsComputerCheckupEnabled(object sender, DoWorkEventArgs e) { }
        public static void Worker_IsRemoveRPEnabled(object sender, DoWorkEventArgs e) { }
        public static void Worker_IsGetAssistanceEnbaled(object sender, DoWorkEventArgs e) { }
        public static void Worker_IsGetAssistanceShowing(object sender, DoWorkEventArgs e) { }
        public static void Worker_IsContactInfoEnabled(object sender, DoWorkEventArgs e) { }
        public static void Worker_IsContactInfoShowing(object sender, DoWorkEventArgs e) { }
        public static bool Worker_IsNoRpImage() { return false; }
        public static bool Worker_IsWimBootImage() { return false; }
        public static bool Worker_DisableMSR() { return false; }
        #endregion

        #region launchers
        public static void Worker_RunMSSystemRefresh(object sender, DoWorkEventArgs e) { }
        public static void Worker_RunMSSystemRecovery(object sender, DoWorkEventArgs e) { }
        public static void Worker_RunMSPBR(object sender, DoWorkEventArgs e) { }
        public static void Worker_RunMSFileHistory(object sender, DoWorkEventArgs e) { }
        public static void Worker_RunMSBackupAndRestore(object sender, DoWorkEventArgs e) { }
        public static void Worker_RunComputerCheckup(object sender, DoWorkEventArgs e) { }
        public static void Worker_RunHPGetAssistance(object sender, DoWorkEventArgs e) { }
        public static void Worker_OpenContactHPWebsite(object sender, DoWorkEventArgs e) { }
        #endregion

        #region software reinstall (filled in Director.Software.cs)
        public static void Worker_QuerySoftware(object sender, DoWorkEventArgs e) { }
        public static void Worker_InstallSoftware(object sender, DoWorkEventArgs e) { }
        #endregion

        #region recovery media (filled in Director.RecoveryMedia.cs)
        public static void Worker_GetRecoveryMediaRequirement(object sender, DoWorkEventArgs e) { }
        public static int GetDriveNominationValueFromDriveLetter(string driveLetter) { return 0; }
        public static void Worker_CreateRecoveryFlashDrive(object sender, DoWorkEventArgs e) { }
        public static void Worker_CreateRecoveryDisk_PreSplit(object sender, DoWorkEventArgs e) { }
        public static void Worker_DetectInsertedMedia(object sender, DoWorkEventArgs e) { }
        #endregion

        #region recovery partition (filled in Director.RecoveryPartition.cs)
        public static void Worker_RemoveRecoveryPartition(object sender, DoWorkEventArgs e) { }
        #endregion
    }
}
