/*
 * The software-reinstall work of Director: whether the menu offers it, the query that walks the
 * software root (one folder per software, each with its cva file) into SoftwareEntry items for
 * SoftwareReinstallPage, and the silent install that SwListBoxItem runs for one entry.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using Rebecca.Managers;
using Rebecca.Units;

namespace Rebecca
{
    public static partial class Director
    {
        /// <summary>
        /// Root of the software folders, as MenuPage checks it.
        /// </summary>
        private const string SoftwareRoot = @"C:\SWSetup";

        /// <summary>
        /// Flag that switches software reinstall off, as MenuPage checks it.
        /// </summary>
        private const string NoSoftwareSetupFlag = @"C:\System.sav\flags\NOSWSETUP.flg";

        #region software reinstall
        /// <summary>
        /// Menu check: e.Result is true when the software root exists and its switch-off flag does not.
        /// </summary>
        public static void Worker_IsSoftwareReinstallEnabled(object sender, DoWorkEventArgs e)
        {
            e.Result = Directory.Exists(SoftwareRoot) && !File.Exists(NoSoftwareSetupFlag);
            LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, string.Format("Worker_IsSoftwareReinstallEnabled = {0}", e.Result));
        }

        /// <summary>
        /// Walks the software root of a SoftwareSourceRule (e.Argument; the default rule on C:\SWSetup
        /// when none is given), parses each software folder's cva in the user's cva language and
        /// leaves a List&lt;SoftwareEntry&gt; in e.Result, valid or not; the page shows the valid ones.
        /// </summary>
        public static void Worker_QuerySoftware(object sender, DoWorkEventArgs e)
        {
            LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, string.Format("--- start ---"));

            List<SoftwareEntry> list = new List<SoftwareEntry>();
            SoftwareSourceRule rule = e.Argument as SoftwareSourceRule ?? new SoftwareSourceRule { Root = SoftwareRoot };

            try
            {
                string lang = LangIniParser.GetLang(CultureInfo.CurrentUICulture.LCID);
                string sysID = MachineManager.SystemID;
                LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, string.Format("    Root = {0}, Lang = {1}, SysID = {2}", rule.Root, lang, sysID));

                CvaParser parser = new CvaParser();

                foreach (string dir in Directory.GetDirectories(rule.Root))
                {
                    string name = Path.GetFileName(dir);

                    if (rule.IgnoreFolders.Exists(f => string.Equals(f, name, StringComparison.OrdinalIgnoreCase)))
                    {
                        LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, string.Format("    Ignore folder {0}", dir));
                        continue;
                    }

                    List<CvaResult> results;
                    parser.Parsing2(dir, lang, sysID, out results);

                    foreach (CvaResult r in results)
                    {
                        SoftwareEntry entry = new SoftwareEntry();
                        entry.Title = r.Title;
                        entry.VendorVer = r.VendorVer;
                        entry.Description = r.Description;
                        entry.SwType = ToSoftwareType(r.SWType);
                        entry.SilentInstallExe = r.SilentInstallExe;
                        entry.SilentInstallPara = r.SilentInstallPara;
                        entry.MonitorChildProc = r.MonitorChildProc;
                        entry.IgnorePNameList = r.IgnoreProcNameList;
                        entry.PassCodeList = r.PassCodeList;
                        // no [ReturnCode] lines: leave it null so the install falls back to the pass codes
                        entry.ReturnCodeList = (r.ReturnCodeList != null && r.ReturnCodeList.Count > 0) ? r.ReturnCodeList : null;
                        entry.IsValid = r.IsValid;
                        list.Add(entry);

                        LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, string.Format("    Found {0} \"{1}\" ({2}) valid = {3}", entry.SwType, entry.Title, r.CvaPathName, entry.IsValid));
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.LogException("Director.Worker_QuerySoftware", ex);
            }

            e.Result = list;
            LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, string.Format("--- end --- {0} entries", list.Count));
        }

        /// <summary>
        /// Installs the SoftwareEntry in e.Argument silently; e.Result is the int exit code
        /// (0 or a pass/return code counted as success means installed).
        /// </summary>
        public static void Worker_InstallSoftware(object sender, DoWorkEventArgs e)
        {
            SoftwareEntry entry = (SoftwareEntry)e.Argument;
            LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, string.Format("Install \"{0}\"", entry.Title));

            e.Result = CommandManager.Worker_InstallSoftware(sender as BackgroundWorker, entry);

            LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, string.Format("Install \"{0}\" exit code = {1}", entry.Title, e.Result));
        }

        /// <summary>
        /// Maps the cva's [General] Type to the page's software type.
        /// </summary>
        private static E_SOFTWARE_TYPE ToSoftwareType(string swType)
        {
            switch ((swType ?? "").Trim().ToUpper())
            {
                case "APP":
                    return E_SOFTWARE_TYPE.APP;
                case "DRIVER":
                    return E_SOFTWARE_TYPE.DRIVER;
                case "HPUPDATE":
                    return E_SOFTWARE_TYPE.HPUPDATE;
                default:
                    return E_SOFTWARE_TYPE.UNKNOWN;
            }
        }
        #endregion
    }
}
