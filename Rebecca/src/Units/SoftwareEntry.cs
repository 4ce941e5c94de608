/*
 * One piece of software that the software-reinstall page can offer: what the cva file of a
 * software folder says about it (title, vendor version, description, type), how it installs
 * silently, how its end is watched (child processes and the ones to ignore) and which exit
 * codes count as success (pass codes, return codes). Director.Worker_QuerySoftware builds these;
 * SwListBoxItem hands one to Director.Worker_InstallSoftware.
 */
using System;
using System.Collections.Generic;

namespace Rebecca.Units
{
    /// <summary>
    /// A software entry found under the software root, ready to be listed and installed.
    /// </summary>
    public class SoftwareEntry
    {
        /// <summary>
        /// Title in the user's cva language (US title when that language has none).
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Vendor version, shown as "Version 00" on the page.
        /// </summary>
        public string VendorVer { get; set; }

        /// <summary>
        /// Description in the user's cva language (US description when that language has none).
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// The group the page lists the entry under.
        /// </summary>
        public E_SOFTWARE_TYPE SwType { get; set; }

        /// <summary>
        /// Full path of the silent installer.
        /// </summary>
        public string SilentInstallExe { get; set; }

        /// <summary>
        /// Parameters of the silent installer (may hold %VARIABLES%).
        /// </summary>
        public string SilentInstallPara { get; set; }

        /// <summary>
        /// True when the install waits for the installer's child processes as well.
        /// </summary>
        public bool MonitorChildProc { get; set; }

        /// <summary>
        /// Upper-case process names not waited for while child processes are watched.
        /// </summary>
        public List<string> IgnorePNameList { get; set; }

        /// <summary>
        /// Exit codes that count as success; null when the software has no pass codes.
        /// </summary>
        public List<int> PassCodeList { get; set; }

        /// <summary>
        /// Return codes as "code:disposition[:value]"; null when the cva lists none.
        /// </summary>
        public List<string> ReturnCodeList { get; set; }

        /// <summary>
        /// True when the cva is complete and its silent installer exists; only these are listed.
        /// </summary>
        public bool IsValid { get; set; }

        /// <summary>
        /// The order the page lists entries in: by type, then by title.
        /// </summary>
        public static int CompareSoftwareEntry(SoftwareEntry x, SoftwareEntry y)
        {
            int result = x.SwType.CompareTo(y.SwType);

            if (result == 0)
            {
                result = string.Compare(x.Title, y.Title, StringComparison.CurrentCulture);
            }

            return result;
        }
    }
}
