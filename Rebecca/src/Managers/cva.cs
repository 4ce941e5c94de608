/*
 * Locates CVA description files for a software package folder, reads their bracketed sections and
 * key=value lines into install metadata, and adds settings taken from optional flag files beside
 * them. Parsing handles one package: it picks the first candidate folder that holds exactly one
 * .cva, fills a long set of out parameters, and reads the PassCode file from the package folder
 * itself. Parsing2 searches the chosen folder and all its subfolders, builds one CvaResult per
 * .cva found, and reads PassCode and the flag files from each cva's own folder. Both methods share
 * the same section parsing and SilentInstall splitting and log through LogManager. Both mark a
 * result valid only when title, version, type and an existing installer path are all present.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.IO;
using System.Windows.Controls;    // to support CheckBox type in this file
using System.Windows.Input;       // to support Cursor type in this file
using System.Windows.Threading;   // to support Dispatcher type in this file
using System.Windows.Media;       // to support Brushes type in this file
using System.ComponentModel;   //BackgroundWorker

namespace Rebecca.Managers
{
    /// <summary>
    /// Holds one parsed cva as returned by Parsing2. Because it is a struct, a copy holds
    /// references to the same list objects as the original until its list fields are given new
    /// lists.
    /// </summary>
    public  struct CvaResult
    {
        /// <summary>
        /// Upper-cased, de-duplicated process names read from CProcName.IgnoreList in the cva's
        /// folder; Parsing2 fills this property.
        /// </summary>
        public List<string> IgnoreProcNameList { get; set; }
        #region "Class members"

        /// <summary>
        /// True only when Title, Ver and SWType are non-empty and SilentInstallExe names a file
        /// that exists; VendorVer, Description and system ID support do not affect it.
        /// </summary>
        public bool IsValid;
        /// <summary>
        /// Full path of the .cva file the entry was read from.
        /// </summary>
        public string CvaPathName;
        public string Title;
        public string Ver;
        public string VendorVer;
        public string SWType;
        public string Description;
        /// <summary>
        /// Installer path after surrounding quotes are removed, ".exe" is added to a file name
        /// without an extension, and the cva folder is prefixed when the path is not found as
        /// given.
        /// </summary>
        public string SilentInstallExe;
        /// <summary>
        /// Text after the executable on the SilentInstall= line, trimmed; empty when the line has
        /// nothing after the executable.
        /// </summary>
        public string SilentInstallPara;
        public bool IsSilentInstallExeExisting;
        /// <summary>
        /// True when HDD.bin exists in the cva's folder, false when it does not.
        /// </summary>
        public bool RunFromHDD;
        /// <summary>
        /// False when NoCProc.bin exists in the cva's folder, otherwise true.
        /// </summary>
        public bool MonitorChildProc;

       
        public List<string> IgnoreList;

        /// <summary>
        /// True when FShutDown.bin exists in the cva's folder.
        /// </summary>
        public bool ForceShutDown;
        /// <summary>
        /// Distinct integers from the PassCode file; null when that file is absent, and an empty
        /// list when it exists but holds no line that parses.
        /// </summary>
        public List<int> PassCodeList;
        /// <summary>
        /// Raw lines from the [ReturnCode] section that contain a colon, stored whole without
        /// splitting.
        /// </summary>
        public List<string> ReturnCodeList;

        #endregion
    }

    /// <summary>
    /// Keeps no fields, so every call works only from its arguments and the files it reads.
    /// </summary>
    class CvaParser
    {
        #region "Constructor"
        public CvaParser() { }
        #endregion

        #region "Public member functions"
        /*
         * DirName - e.g. "x:\old\cva"
         * Lang    - e.g. "ENU"
        */
        public void Parsing(string DirName,
                            string Lang,
                            string SysID,
                            out bool IsValid,
                            out string CvaPathName,
                            out string Title,
                            out string Ver,
                            out string VendorVer,
                            out string SWType,
                            out string Description,
                            out string SilentInstallExe,
                            out string SilentInstallPara,
                            out bool IsSilentInstallExeExisting,
                            out bool RunFromHDD,
                            out bool MonitorChildProc,
                            out List<string> IgnoreProcNameList,
                            out bool ForceShutDown,
                            out List<int> PassCodeList,
                            out List<string> ReturnCodeList)
        {
            // Parsing returns everything through its out parameters, which are all assigned first
            // so that every exit path leaves them set.
            LogManager.NewLine();
            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format( "--- start ---"));
            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format( "    [IN] DirName = {0}" , DirName));
            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format( "    [IN] Lang = {0}" , Lang));

            //Initialize
            IsValid = false;
            CvaPathName = "";
            Title = "";
            Ver = "";
            VendorVer = "";
            SWType = "";
            Description = "";
            SilentInstallExe = "";
            SilentInstallPara = "";
            IsSilentInstallExeExisting = false;
            // These defaults last only when no cva is found and the method returns early;
            // otherwise the flag-file checks at the end overwrite RunFromHDD, MonitorChildProc and
            // ForceShutDown.
            RunFromHDD = true;
            MonitorChildProc = true;
            IgnoreProcNameList = new List<string>();
            ForceShutDown = false;
            PassCodeList = new List<int>();
            ReturnCodeList = new List<string>();

            #region "Find the cva file"
            // cvaPath and mainDir stay empty until a folder holding exactly one cva is found; an
            // empty cvaPath is what keeps the search loop going.
            string cvaPath = "";
            string mainDir = "";
            // (1) Find directory with cva files
            for (int i = 0; (i < 2) && (cvaPath == ""); i++)
            {
                string dirName = "";
                // Search order: pass 0 tries DirName\Lang and pass 1 tries DirName, each falling
                // back to DirName\US when its folder is missing. With DirName x:\old\cva and Lang
                // ENU the candidates are x:\old\cva\ENU (or x:\old\cva\US), then x:\old\cva; the
                // loop stops once cvaPath is set.
                switch (i)
                {
                    case 0:  // SW/Lan
                        dirName = string.Format( "{0}\\{1}" , DirName, Lang);
                        break;
                    case 1:  // SW
                        dirName = DirName;
                        break;
                }
                // A missing candidate is swapped for the US folder, and the pass is skipped only
                // when that folder is missing too.
                if (Directory.Exists(dirName) == false)
                {
                    dirName = string.Format( "{0}\\US" , DirName);
                    if (Directory.Exists(dirName) == false)
                    {
                        // Not found
                        LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, string.Format( "    Path \"{0}\" is not found" , dirName));
                        continue;
                    }
                }
                DirectoryInfo di = new DirectoryInfo(dirName);
                // GetFiles looks in this folder only, not in subfolders; the extension test below
                // keeps just the files whose extension is exactly .cva in any letter case.
                FileInfo[] fileArray = di.GetFiles("*.cva");
               UInt32 cvaCount = 0;
               string tmpCvaPath = "";
               foreach (FileInfo fi in fileArray)
               {
                   if (fi.Extension.ToLower() == ".cva")
                   {
                       cvaCount++;
                       tmpCvaPath = fi.FullName;
                   }
               }
               // A folder counts only when it holds exactly one .cva. With none or with several,
               // the pass is logged and the next candidate is tried, so a folder with two cvas
               // never supplies a result.
               if (cvaCount == 0)
               {
                   //Not found
                   LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, string.Format( "    No cva in folder \"{0}\"" , dirName));
               }
               else if (cvaCount == 1)
               {
                   //Ok
                   cvaPath = tmpCvaPath;
                   LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format( "    File \"{0}\" is found" , cvaPath));

                   // mainDir is the folder that holds the flag files
                   mainDir = dirName;
               }
               else
               {
                   //More than 1 cva in folder
                   LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, string.Format( "    More than 1 cva in folder \"{0}\"" , dirName));
               }
            }

            // No candidate held exactly one cva: the out values keep their defaults, IsValid stays
            // false, and PassCodeList is still an empty list rather than null.
            if (cvaPath == "")
            {
                //Not found
                LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, string.Format( "    - No cva identified in folder \"{0}\"" , DirName));
                return;
            }
            #endregion

            #region "Read pass code"
            // PassCode is looked up in DirName itself, not in the folder where the cva was found,
            // unlike the flag files read at the end.
            string pcpath = string.Format( "{0}\\PassCode" , DirName);
            if (File.Exists(pcpath))
            {
                // The reader is opened outside any try, so an exception while opening the file
                // propagates to the caller, with the remaining outputs still at their defaults.
                using (StreamReader sr = new StreamReader(pcpath))
                {
                  string tmpString = "";
                   // Reads to the end of the file; blank and whitespace-only lines are ignored.
                   while ((tmpString = sr.ReadLine()) != null)
                   {
                       if (tmpString.Trim() == "")
                       {
                           continue;
                       }

                       try
                       {
                           int tmpInt = Convert.ToInt32(tmpString);
                           if (PassCodeList.Contains(tmpInt))
                           {
                               continue;
                           }
                           else
                           {
                               PassCodeList.Add(tmpInt);
                               LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format( "    Found pass code - {0}" , tmpInt));
                           }
                       }
                       catch (Exception)
                       {
                           LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format( "    Cannot convert \"{0}\" to int" , tmpString));
                       }
                   } //while ((tmpString = sr.ReadLine()) != null)
                }     //using (StreamReader sr = new StreamReader(pcpath))
            }         //if (File.Exists(pcpath) == true)
            else
            {
                // Null rather than an empty list is what tells callers that no PassCode file
                // exists.
                PassCodeList = null;
            }
            #endregion

            #region "Read cva content"
            // return path name
            CvaPathName = cvaPath;
            // directory of the cva file
            int lastBackslashPos = cvaPath.LastIndexOf("\\");
            // Keeps the trailing backslash: x:\old\cva\ENU\sw.cva gives x:\old\cva\ENU\, so a
            // relative installer path can be appended directly.
            string cvaDirName = cvaPath.Substring(0, (lastBackslashPos + 1));

            // create a Stream
            using (StreamReader sr = new StreamReader(cvaPath))
            {
                // title_US and desp_US collect the US entries so they can stand in for missing
                // Lang entries after the loop.
                string aLine = "";
                string title_US = "";
                string desp_US = "";

                try
                {
                    // Only this local copy of Lang changes; a Lang of "16" makes the reader match
                    // SP= title keys and the [SP.Software Description] section.
                    if (Lang == "16")
                        Lang = "SP";

                    int nLine;

                    title_US = "";
                    Title = "";
                    SilentInstallExe = "";
                    SilentInstallPara = "";

                    desp_US = "";
                    string header = "";
                    // isSupportedSysID is only ever set to true, so one matching line anywhere in
                    // [System Information] is enough.
                    bool isSupportedSysID = false;
                    nLine = 0;

                    while ((aLine = sr.ReadLine()) != null)
                    {
                        nLine++;

                        if (aLine == "")
                            continue;

                        // A line written as [Name] switches the current section; every other line
                        // is read according to the most recent header, and lines before the first
                        // header match no section.
                        if (aLine.StartsWith("[") && aLine.EndsWith("]"))
                        {
                            // The text between the brackets is used untrimmed, so [ General ]
                            // would not match "General".
                            header = aLine.Substring(1, aLine.Length - 2);
                        }
                        else if (header == "Software Title")
                        {
                            // The US= check comes first, so when Lang is "US" the value goes to
                            // title_US and reaches Title through the fallback after the loop. A
                            // repeated key overwrites the earlier value, so the last occurrence
                            // wins.
                            if (aLine.StartsWith("US="))
                            {
                                title_US = aLine.Substring(3);
                            }
                            else if (aLine.StartsWith(Lang + "="))
                            {
                                Title = aLine.Substring(Lang.Length + 1);
                            }
                        }
                        else if (header == "US.Software Description" && aLine != "\n")
                        {
                            // ReadLine strips line endings, so description lines are joined with
                            // no separator: "First part" followed by "second" gives "First
                            // partsecond".
                            desp_US += aLine;
                        }
                        else if (header == string.Format( "{0}.Software Description" , Lang) && aLine != "\n")
                        {
                            Description += aLine;
                        }
                        else if (header == "General")
                        {
                            // Values under [General] are taken verbatim after the key, without
                            // trimming; other keys in this section are ignored.
                            if (aLine.StartsWith("Type="))
                            {
                                string TypeEqual = "Type=";
                                SWType = aLine.Substring(TypeEqual.Length);
                            }
                            else if (aLine.StartsWith("Version="))
                            {
                                string VersionEqual = "Version=";
                                Ver = aLine.Substring(VersionEqual.Length);
                            }
                            else if (aLine.StartsWith("VendorVersion="))
                            {
                                string VendorVersionEqual = "VendorVersion=";
                                VendorVer = aLine.Substring(VendorVersionEqual.Length);
                            }
                        }
                        else if (header == "System Information")
                        {
                            // Support is a substring test: with SysID 1234, any line containing
                            // =0x1234 marks the ID as supported. The result only produces a
                            // warning after the loop.
                            string sysIdToken = string.Format("=0x{0}" , SysID);
                            int sysIdPos = aLine.IndexOf(sysIdToken);
                            if (!isSupportedSysID && sysIdPos != -1)
                            {
                                isSupportedSysID = true;
                            }
                        }
                        else if (header == "ReturnCode")
                        {
                            // Any line holding a colon is kept whole; its fields are not split
                            // here.
                            string rCodeString = ":";
                            if (aLine.Contains(rCodeString))
                            {
                                ReturnCodeList.Add(aLine);   // Format <Return Code>:<Disposition>:<Disposition Value>:
                            }
                        }
                        else if (header == "Install Execution")
                        {
                            // Only the SilentInstall= key is read in this section; its value is
                            // split into an installer path and its parameters.
                            string sInstallString = "SilentInstall=";
                            if (aLine.StartsWith(sInstallString))
                            {
                                string temp = aLine.Substring(sInstallString.Length);
                                // Surrounding whitespace is trimmed before the quotes are counted,
                                // so a quote at either end of the value is its first or last
                                // character.
                                temp = temp.Trim();

                                // Split on the quote character gives one more piece than there are
                                // quotes: "setup.exe" -s splits into three pieces, so num_of_quote
                                // is 2.
                                int num_of_quote = temp.Split('"').Length - 1;
                                // A value wrapped in exactly two quotes keeps them only if the
                                // unquoted text names an existing file as given, under the cva
                                // folder, or under the cva folder with .exe added. Otherwise the
                                // quotes are dropped, so a quoted whole command such as "setup.exe
                                // -s" is split at its first space below.
                                if (temp.StartsWith("\"") && temp.EndsWith("\"") && (num_of_quote == 2))
                                {   // Only 1 execution so no space is allowed - e.g. "i386\setupAll.exe"
                                    // Exception: sometimes SilentInstall has space and should not have double quote around the exe name
                                    if (!File.Exists(string.Format( "{0}" , temp.Trim('"'))))
                                    {
                                        if (!File.Exists(string.Format( "{0}{1}" , cvaDirName, temp.Trim('"'))))
                                        {   //no space exists - remove extra ""
                                            if (!File.Exists(string.Format( "{0}{1}.exe" , cvaDirName, temp.Trim('"'))))
                                            {
                                                temp = temp.Trim('"');
                                            }
                                        }
                                    }
                                }
                                else if (num_of_quote == 0)
                                {
                                    // Unquoted text that names an existing file by the same three
                                    // lookups gets quotes added, so a path containing spaces stays
                                    // whole; otherwise it is split at the first space.
                                    if (File.Exists(temp) || File.Exists(string.Format( "{0}{1}" , cvaDirName, temp)) || File.Exists(string.Format( "{0}{1}.exe" , cvaDirName, temp)))
                                    {  //no space exists but missing ""
                                        temp = string.Format( "\"{0}\"" , temp);
                                    }
                                }

                                // To separate exe and para. Here we assume no double quote around exe name 
                                string exePath = "";
                                // Quoted form: exePath runs through the closing quote and the rest
                                // becomes the parameters. For "i386\setup.exe" -s the closing
                                // quote is at index 15 and exePath is 16 characters; the
                                // 19-character value is longer than 17, so the parameters are "
                                // -s", trimmed to "-s" below.
                                if (temp.StartsWith("\""))
                                {                    // start with double quote - e.g. "i386\setupall.exe" -s"
                                    int dqPos = temp.IndexOf("\"", 1);
                                    // Without a closing quote exePath stays empty, and the steps
                                    // below turn it into ".exe", checked as given and otherwise
                                    // placed under the cva folder.
                                    if (dqPos != -1)
                                    {
                                        exePath = temp.Substring(0, dqPos + 1);
                                        if (temp.Length > (exePath.Length + 1))   // there must be other character after \"
                                        {
                                            SilentInstallPara = temp.Substring(dqPos + 1);
                                        }
                                    }
                                }
                                else
                                {
                                    // Unquoted form splits at the first space: setupall.exe -s
                                    // gives exePath setupall.exe and parameters -s; with no space
                                    // the whole value is the path.
                                    int spacePos = temp.IndexOf(" ");
                                    if (spacePos == -1)
                                    {                  // No space - e.g. setupall.exe
                                        exePath = temp;
                                    }
                                    else
                                    {                          // Has space - e.g. setupall.exe -s
                                        exePath = temp.Substring(0, spacePos);
                                        SilentInstallPara = temp.Substring(spacePos + 1);
                                    }
                                }

                                // Removes the quotes kept by the quoted form so the path can be
                                // passed to File.Exists.
                                if (exePath.StartsWith("\"") && exePath.EndsWith("\""))
                                {  // To remove the quotes like "JRE\setup.exe"
                                    exePath = exePath.Trim('"');
                                }
                                SilentInstallPara = SilentInstallPara.Trim();

                                // For split/hotpatch
                                int lastslashPos = exePath.LastIndexOf("\\");
                                string exeFileName= exePath.Substring(lastslashPos + 1);   // the full file name after the last slash
                                int lastdotPos = exeFileName.LastIndexOf(".");     
                                if(lastdotPos == -1)    // this means no dot in this file ==> no extension name
                                {                             //  so if we cannot find the file, we should add .exe
                                    exePath +=".exe";
                                }

                                // File.Exists resolves a relative path against the process's
                                // current directory, so an absolute path, or one valid from there,
                                // is kept as is.
                                if (File.Exists(exePath))
                                {
                                    SilentInstallExe = exePath;
                                }
                                else
                                {
                                    // Any other path is taken relative to the cva folder without
                                    // checking; cvaDirName ends with a backslash, so
                                    // x:\old\cva\ENU\ plus i386\setup.exe gives
                                    // x:\old\cva\ENU\i386\setup.exe.
                                    SilentInstallExe = string.Format( "{0}" , cvaDirName + exePath);
                                }
                            }

                        }    // else if (header == "Install Execution")                            

                    } // while ((aLine = sr.ReadLine()) != null)

                    // Falls back when the Lang entry was missing and also when it was present but
                    // empty, since both leave Title empty.
                    if (Title.Length == 0)
                    {
                        // Title for current Lang is not found, use title_US
                        Title = title_US;
                    }
                    if (Description.Length == 0)
                    {
                        // Description for current Lang is not found, use desp_US
                        Description = desp_US;
                    }

                    // These checks only log; IsValid is decided afterwards, and an unsupported
                    // system ID does not block it.
                    if (isSupportedSysID == false)
                    {
                        // not found
                        LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format( "    Warning: {0} - Does not support sysID {1}" , cvaPath, SysID));
                    }
                    if (Title == "")
                    {
                        LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format( "    Error: {0} - Title is empty" , cvaPath));
                    }
                    if (Ver == "")
                    {
                        LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format( "    Error: {0} - Version is empty" , cvaPath));
                    }
                    if (SWType == "")
                    {
                        LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format( "    Error: {0} - Type is empty" , cvaPath));
                    }
                    if (SilentInstallExe == "")
                    {
                        LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format( "    Error: {0} - SilentInstall is empty" , cvaPath));
                    }
                    else
                    {
                        // Check if file SilentInstall does exist
                        LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format( "    Check file existence - \"{0}\"" , SilentInstallExe));
                        // This is the first existence check on the final path, which may be the
                        // cva-folder fallback chosen above without checking.
                        if (File.Exists(SilentInstallExe) == false)
                        {
                            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format( "    Error: {0} - SilentInstall \"{1}\" is not existing" , cvaPath, SilentInstallExe));
                            IsSilentInstallExeExisting = false;
                        }
                        else
                        {
                            IsSilentInstallExeExisting = true;
                        }
                    }

                    // IsValid needs all four values non-empty and the installer file present;
                    // VendorVer and Description may be empty.
                    if ((Title != "") && (Ver != "") && (SWType != "") && (SilentInstallExe != ""))
                    {
                        if (IsSilentInstallExeExisting)
                        {
                            IsValid = true;
                        }
                    }

                } // try
                catch (Exception ex)
                {
                    // A read error is logged under the method name and leaves IsValid false,
                    // keeping whatever fields were read before it; the flag files below are still
                    // checked.
                    string memberName = string.Format( "CvaParser.Parsing");
                    LogManager.LogException(memberName, ex);
                }
            }     //using (StreamReader sr = new StreamReader(cvaPath))
            #endregion

            #region "Read extra installation info"

            #region "RunFromHDD"
            // Flag files are looked up in mainDir, the folder where the single cva was found,
            // written without a trailing backslash; only their existence matters, not their
            // content.
            string runFromHDDFileName = string.Format( "{0}\\HDD.bin" , mainDir);
            // HDD.bin present means true and absent means false, so the true default survives only
            // the early return.
            if (File.Exists(runFromHDDFileName))
            {
                //The program runs from HDD
                RunFromHDD = true;
            }
            else
            {
                RunFromHDD = false;
            }
            #endregion

            #region "NoCProc"
            string MonitorChildProcFileName = string.Format( "{0}\\NoCProc.bin" , mainDir);
            // The sense is inverted: the presence of NoCProc.bin turns MonitorChildProc off.
            if (File.Exists(MonitorChildProcFileName))
            {
                //The program does not need to monitor child process
                MonitorChildProc = false;
            }
            else
            {
                MonitorChildProc = true;
            }
            #endregion

            #region "FShutDown"
            string ForceShutDownFileName = string.Format( "{0}\\FShutDown.bin" , mainDir);
            // FShutDown.bin present sets ForceShutDown; when it is absent the value is false.
            if (File.Exists(ForceShutDownFileName))
            {
                //The program ask to  force shut down the system after installation
                ForceShutDown = true;
            }
            else
            {
                ForceShutDown = false;
            }
            #endregion

            #region "IgnoreList"
            string IgnoreListFileName = string.Format( "{0}\\CProcName.IgnoreList" , mainDir);
            // A missing ignore-list file leaves IgnoreProcNameList as the empty list assigned at
            // the start.
            if (File.Exists(IgnoreListFileName))
            {
                using (StreamReader sr = new StreamReader(IgnoreListFileName))
                {
                    string aLine = "";

                    // A read error is logged and the names collected before it are kept.
                    try
                    {
                        int nLine;
                        nLine = 0;
                        while ((aLine = sr.ReadLine()) != null)
                        {
                            nLine++;
                            // Each name is trimmed and upper-cased, so " setup.exe " and
                            // "SETUP.EXE" collapse into one entry; blank lines are skipped.
                            string procName = aLine.Trim().ToUpper();
                            if (procName == "")
                            {
                                continue;
                            }

                            if (!IgnoreProcNameList.Contains(procName))
                            {
                                IgnoreProcNameList.Add(procName);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        string memberName = string.Format( "CvaParser.Parsing");
                        LogManager.LogException(memberName, ex);
                    }
                }
            }  
            #endregion

            #endregion

            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format( "--- end ---"));           
        }

        #endregion
        
        /// <summary>
        /// Multi-cva variant: the first candidate folder with any .cva beneath it yields a
        /// CvaResult for each of those files, each read against its own folder.
        /// </summary>
        public void Parsing2(string DirName,
                            string Lang,
                            string SysID,
                            out List<CvaResult> Result)
        {
            // Result starts empty and stays empty when no candidate folder contains a cva, so
            // callers get an empty list, not null.
            Result = new List<CvaResult>();
            LogManager.NewLine();
            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format( "--- start ---"));
            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format( "    [IN] DirName = {0}" , DirName));
            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format( "    [IN] Lang = {0}" , Lang));

            //Initialize
            CvaResult inst = new CvaResult();
            // inst is one struct reused for every cva found; the values assigned here are starting
            // values for the first cva, and later cvas begin from the previous cva's values except
            // where they are reset or reassigned in the loop.
            inst.IsValid = false;
            inst.CvaPathName = "";
            inst.Title = "";
            inst.Ver = "";
            inst.VendorVer = "";
            inst.SWType = "";
            inst.Description = "";
            inst.SilentInstallExe = "";
            inst.SilentInstallPara = "";
            inst.IsSilentInstallExeExisting = false;
            inst.RunFromHDD = true;
            inst.MonitorChildProc = true;
            inst.IgnoreProcNameList = new List<string>();
            inst.ForceShutDown = false;
            inst.PassCodeList = new List<int>();
            inst.ReturnCodeList = new List<string>();

            #region "Find the cva file"
            string cvaPath = "";
            // (1) Find directory with cva files
            for (int i = 0; (i < 2) && (cvaPath == ""); i++)
            {
                string dirName = "";
                // Same candidate order as Parsing: DirName\Lang, then DirName, each falling back
                // to DirName\US; the second pass runs only if the first found no cva at all.
                switch (i)
                {
                    case 0:  // SW/Lan
                        dirName = string.Format( "{0}\\{1}" , DirName, Lang);
                        break;
                    case 1:  // SW
                        dirName = DirName;
                        break;
                }
                if (Directory.Exists(dirName) == false)
                {
                    dirName = string.Format( "{0}\\US" , DirName);
                    if (Directory.Exists(dirName) == false)
                    {
                        // Not found
                        LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, string.Format( "    Path \"{0}\" is not found" , dirName));
                        continue;
                    }
                }
                DirectoryInfo di = new DirectoryInfo(dirName);
                // The search is recursive, so a pass over DirName also reaches every language
                // subfolder beneath it, and every cva found there becomes a result.
                FileInfo[] fileArray = di.GetFiles("*.cva", SearchOption.AllDirectories);
               
                UInt32 cvaCount = 0;
                string tmpCvaPath = "";
                // Each matching file is processed completely inside this loop and appended to
                // Result, in the order GetFiles returns them.
                foreach (FileInfo fi in fileArray)
                {
                    if (fi.Extension.ToLower() == ".cva")
                    {
                        cvaCount++;
                        tmpCvaPath = fi.FullName;
                        // Setting cvaPath also ends the outer loop after this pass, so the
                        // fallback pass is skipped once any cva is found.
                        cvaPath = tmpCvaPath;
                        LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format( "    File \"{0}\" is found" , cvaPath));
                        LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, string.Format( "    More than 1 cva in folder \"{0}\"" , dirName));

                        if (cvaPath == "")
                        {
                            //Not found
                            LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, string.Format( "    - No cva identified in folder \"{0}\"" , DirName));
                            return;
                        }

                        // Each cva gets its own result
                        inst.IsValid = false;
                        inst.Ver = "";
                        inst.VendorVer = "";
                        inst.SWType = "";
                        inst.Description = "";
                        // New lists are needed because the copy stored by Result.Add refers to the
                        // same list objects as inst; reusing them would make every stored entry
                        // share one pass-code, return-code and ignore list.
                        inst.PassCodeList = new List<int>();
                        inst.ReturnCodeList = new List<string>();
                        inst.IgnoreProcNameList = new List<string>();

                        // cvaDir is the parent of CVA file
                        int lastBackslashPos = cvaPath.LastIndexOf("\\");
                        // mainDir is the cva's own folder with a trailing backslash. It is the
                        // prefix for relative installer paths and the place where PassCode and the
                        // flag files are looked up.
                        string mainDir = cvaPath.Substring(0, lastBackslashPos + 1);   //For "PassCode" file
                
                        #region "Read pass code"
                        // Unlike Parsing, PassCode is read for each cva from its own folder; when
                        // it is absent, that entry's list is null.
                        string pcpath = string.Format( "{0}\\PassCode" , mainDir);
                        if (File.Exists(pcpath))
                        {
                            using (StreamReader sr = new StreamReader(pcpath))
                            {
                                string tmpString = "";
                                while ((tmpString = sr.ReadLine()) != null)
                                {
                                    if (tmpString.Trim() == "")
                                    {
                                        continue;
                                    }

                                    try
                                    {
                                        int tmpInt = Convert.ToInt32(tmpString);
                                        if (inst.PassCodeList.Contains(tmpInt))
                                        {
                                            continue;
                                        }
                                        else
                                        {
                                            inst.PassCodeList.Add(tmpInt);
                                            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format( "    Found pass code - {0}" , tmpInt));
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format( "    Cannot convert \"{0}\" to int" , tmpString));
                                    }
                                } //while ((tmpString = sr.ReadLine()) != null)
                            }     //using (StreamReader sr = new StreamReader(pcpath))
                        }         //if (File.Exists(pcpath) == true)
                        else
                        {
                            inst.PassCodeList = null;
                        }
                        #endregion

                        #region "Read cva content"
                        // Each entry records the full path of the cva it came from.
                        inst.CvaPathName = cvaPath;

                        // create a Stream
                        using (StreamReader sr = new StreamReader(cvaPath))
                        {
                            string aLine = "";
                            string title_US = "";

                            try
                            {
                                // Lang belongs to the whole call, so once "16" has been mapped it
                                // holds "SP" for every later cva as well.
                                if (Lang == "16")
                                    Lang = "SP";

                                int nLine;

                                title_US = "";
                                inst.Title = "";
                                string desp_US = "";

                                inst.SilentInstallExe = "";
                                inst.SilentInstallPara = "";

                                string header = "";
                                bool isSupportedSysID = false;
                                nLine = 0;

                                // Section parsing matches Parsing line for line but writes into
                                // inst instead of out parameters.
                                while ((aLine = sr.ReadLine()) != null)
                                {
                                    nLine++;

                                    if (aLine == "")
                                        continue;

                                    if (aLine.StartsWith("[") && aLine.EndsWith("]"))
                                    {
                                        header = aLine.Substring(1, aLine.Length - 2);
                                    }
                                    else if (header == "Software Title")
                                    {
                                        if (aLine.StartsWith("US="))
                                        {
                                            title_US = aLine.Substring(3);
                                        }
                                        else if (aLine.StartsWith(Lang + "="))
                                        {
                                            inst.Title = aLine.Substring(Lang.Length + 1);
                                        }
                                    }
                                    else if (header == "US.Software Description" && aLine != "\n")
                                    {
                                        desp_US += aLine;
                                    }
                                    else if (header == string.Format( "{0}.Software Description" , Lang) && aLine != "\n")
                                    {
                                        inst.Description += aLine;
                                    }
                                    else if (header == "General")
                                    {
                                        if (aLine.StartsWith("Type="))
                                        {
                                            string TypeEqual = "Type=";
                                            inst.SWType = aLine.Substring(TypeEqual.Length);
                                        }
                                        else if (aLine.StartsWith("Version="))
                                        {
                                            string VersionEqual = "Version=";
                                            inst.Ver = aLine.Substring(VersionEqual.Length);
                                        }
                                        else if (aLine.StartsWith("VendorVersion="))
                                        {
                                            string VendorVersionEqual = "VendorVersion=";
                                            inst.VendorVer = aLine.Substring(VendorVersionEqual.Length);
                                        }
                                    }
                                    else if (header == "System Information")
                                    {
                                        string sysIdToken = string.Format("=0x{0}" , SysID);
                                        int sysIdPos = aLine.IndexOf(sysIdToken);
                                        if (!isSupportedSysID && sysIdPos != -1)
                                        {
                                            isSupportedSysID = true;
                                        }
                                    }
                                    else if (header == "ReturnCode")
                                    {
                                        string rCodeString = ":";
                                        if (aLine.Contains(rCodeString))
                                        {
                                            inst.ReturnCodeList.Add(aLine);   // Format <Return Code>:<Disposition>:<Disposition Value>:
                                        }
                                    }
                                    else if (header == "Install Execution")
                                    {
                                        string sInstallString = "SilentInstall=";
                                        if (aLine.StartsWith(sInstallString))
                                        {
                                            string temp = aLine.Substring(sInstallString.Length);
                                            temp = temp.Trim();

                                            int num_of_quote = temp.Split('"').Length - 1;
                                            // Quote handling matches Parsing, with the three file
                                            // lookups made under this cva's folder.
                                            if (temp.StartsWith("\"") && temp.EndsWith("\"") && (num_of_quote == 2))
                                            {   // Only 1 execution so no space is allowed - e.g. "i386\setupAll.exe"
                                                // Exception: sometimes SilentInstall has space and should not have double quote around the exe name
                                                if (!File.Exists(string.Format( "{0}" , temp.Trim('"'))))
                                                {
                                                    if (!File.Exists(string.Format( "{0}{1}" , mainDir, temp.Trim('"'))))
                                                    {   //no space exists - remove extra ""
                                                        if (!File.Exists(string.Format( "{0}{1}.exe" , mainDir, temp.Trim('"'))))
                                                        {
                                                            temp = temp.Trim('"');
                                                        }
                                                    }
                                                }
                                            }
                                            else if (num_of_quote == 0)
                                            {
                                                if (File.Exists(temp) || File.Exists(string.Format( "{0}{1}" , mainDir, temp)) || File.Exists(string.Format( "{0}{1}.exe" , mainDir, temp)))
                                                {  //no space exists but missing ""
                                                    temp = string.Format( "\"{0}\"" , temp);
                                                }
                                            }

                                            // To separate exe and para. Here we assume no double quote around exe name 
                                            string exePath = "";
                                            if (temp.StartsWith("\""))
                                            {                    // start with double quote - e.g. "i386\setupall.exe" -s"
                                                int dqPos = temp.IndexOf("\"", 1);
                                                if (dqPos != -1)
                                                {
                                                    exePath = temp.Substring(0, dqPos + 1);
                                                    if (temp.Length > (exePath.Length + 1))   // there must be other character after \"
                                                    {
                                                        inst.SilentInstallPara = temp.Substring(dqPos + 1);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                int spacePos = temp.IndexOf(" ");
                                                if (spacePos == -1)
                                                {                  // No space - e.g. setupall.exe
                                                    exePath = temp;
                                                }
                                                else
                                                {                          // Has space - e.g. setupall.exe -s
                                                    exePath = temp.Substring(0, spacePos);
                                                    inst.SilentInstallPara = temp.Substring(spacePos + 1);
                                                }
                                            }

                                            if (exePath.StartsWith("\"") && exePath.EndsWith("\""))
                                            {  // To remove the quotes like "JRE\setup.exe"
                                                exePath = exePath.Trim('"');
                                            }
                                            inst.SilentInstallPara = inst.SilentInstallPara.Trim();
                                            // For split/hotpatch
                                            int lastslashPos = exePath.LastIndexOf("\\");
                                            string exeFileName= exePath.Substring(lastslashPos + 1);   // the full file name after the last slash
                                            int lastdotPos = exeFileName.LastIndexOf(".");     
                                            if(lastdotPos == -1)    // this means no dot in this file ==> no extension name
                                            {                             //  so if we cannot find the file, we should add .exe
                                                exePath +=".exe";
                                            }
                                            if (File.Exists(exePath))
                                            {
                                                // A path found as given, absolute or relative to the
                                                // current directory, is kept unchanged.
                                                inst.SilentInstallExe = exePath;
                                            }
                                            else
                                            {
                                                // A path not found as given is placed under this
                                                // cva's folder, which ends in a backslash, so plain
                                                // concatenation gives a well-formed path.
                                                inst.SilentInstallExe = string.Format( "{0}" , mainDir + exePath);
                                            }
                                        }

                                    }    // else if (header == "Install Execution")                            

                                } // while ((aLine = sr.ReadLine()) != null)

                                // The US title and description stand in when the Lang entries are
                                // missing or empty.
                                if (inst.Title.Length == 0)
                                {
                                    // Title for current Lang is not found, use title_US
                                    inst.Title = title_US;
                                }
                                if (inst.Description.Length == 0)
                                {
                                    // Description for current Lang is not found, use desp_US
                                    inst.Description = desp_US;
                                }

                                if (isSupportedSysID == false)
                                {
                                    // not found
                                    LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format( "    Warning: {0} - Does not support sysID {1}" , cvaPath, SysID));
                                }
                                if (inst.Title == "")
                                {
                                    LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format( "    Error: {0} - Title is empty" , cvaPath));
                                }
                                if (inst.Ver == "")
                                {
                                    LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format( "    Error: {0} - Version is empty" , cvaPath));
                                }
                                if (inst.SWType == "")
                                {
                                    LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format( "    Error: {0} - Type is empty" , cvaPath));
                                }
                                if (inst.SilentInstallExe == "")
                                {
                                    LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format( "    Error: {0} - SilentInstall is empty" , cvaPath));
                                }
                                else
                                {
                                    // Check if file SilentInstall does exist
                                    LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format( "    Check file existence - \"{0}\"" , inst.SilentInstallExe));
                                    if (File.Exists(inst.SilentInstallExe) == false)
                                    {
                                        LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format( "    Error: {0} - SilentInstall \"{1}\" is not existing" , cvaPath, inst.SilentInstallExe));
                                        inst.IsSilentInstallExeExisting = false;
                                    }
                                    else
                                    {
                                        inst.IsSilentInstallExeExisting = true;
                                    }
                                }

                                // Same validity rule as Parsing, written as one condition.
                                if ((inst.Title != "") && (inst.Ver != "") && (inst.SWType != "") && (inst.SilentInstallExe != "") && (inst.IsSilentInstallExeExisting == true))
                                {
                                    inst.IsValid = true;
                                }

                            } // try
                            catch (Exception ex)
                            {
                                // Errors are logged under the name CvaParser.Parsing, so entries
                                // from both methods look alike; the entry is still added to
                                // Result, with IsValid false.
                                string memberName = string.Format( "CvaParser.Parsing");
                                LogManager.LogException(memberName, ex);
                            }
                        }     //using (StreamReader sr = new StreamReader(cvaPath))
                        #endregion

                        #region "Read extra installation info"

                        #region "RunFromHDD"
                        // Flag files are checked in this cva's own folder, so cvas in different
                        // subfolders can carry different settings.
                        string runFromHDDFileName = string.Format( "{0}\\HDD.bin" , mainDir);
                        if (File.Exists(runFromHDDFileName))
                        {
                            //The program runs from HDD
                            inst.RunFromHDD = true;
                        }
                        else
                        {
                            inst.RunFromHDD = false;
                        }
                        #endregion

                        #region "NoCProc"
                        string MonitorChildProcFileName = string.Format( "{0}\\NoCProc.bin" , mainDir);
                        // As in Parsing, the presence of NoCProc.bin turns child-process
                        // monitoring off.
                        if (File.Exists(MonitorChildProcFileName))
                        {
                            //The program does not need to monitor child process
                            inst.MonitorChildProc = false;
                        }
                        else
                        {
                            inst.MonitorChildProc = true;
                        }
                        #endregion

                        #region "FShutDown"
                        string ForceShutDownFileName = string.Format( "{0}\\FShutDown.bin" , mainDir);
                        if (File.Exists(ForceShutDownFileName))
                        {
                            //The program ask to  force shut down the system after installation
                            inst.ForceShutDown = true;
                        }
                        else
                        {
                            inst.ForceShutDown = false;
                        }
                        #endregion

                        #region "IgnoreList"
                        string IgnoreListFileName = string.Format( "{0}\\CProcName.IgnoreList" , mainDir);
                        if (File.Exists(IgnoreListFileName))
                        {
                            using (StreamReader sr = new StreamReader(IgnoreListFileName))
                            {
                                string aLine = "";

                                try
                                {
                                    int nLine;
                                    nLine = 0;
                                    while ((aLine = sr.ReadLine()) != null)
                                    {
                                        nLine++;
                                        // Names are trimmed and upper-cased and go into the list
                                        // created for this cva, with duplicates dropped.
                                        string procName = aLine.Trim().ToUpper();
                                        if (procName == "")
                                        {
                                            continue;
                                        }

                                        if (!inst.IgnoreProcNameList.Contains(procName))
                                        {
                                            inst.IgnoreProcNameList.Add(procName);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    string memberName = string.Format( "CvaParser.Parsing");
                                    LogManager.LogException(memberName, ex);
                                }
                            }
                        }  
                        #endregion
                        #endregion
                        // Stores a copy of inst: later changes to inst's plain fields do not reach
                        // it, and its lists are the ones created for this cva.
                        Result.Add(inst);
                    }
                } //foreach (FileInfo fi in fileArray)

                // cvaCount counts the .cva files in this pass; zero logs the folder and, since
                // cvaPath is still empty, lets the next pass run.
                if (cvaCount == 0)
                {
                    //Not found
                    LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, string.Format( "    No cva in folder \"{0}\"" , dirName));
                }

                // Logged at the end of each pass, so a call that needs both passes logs it twice.
                LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format( "  CvaParser - End"));
            }   // for (int i = 0; (i < 2) && (cvaPath == ""); i++)
            #endregion
        }   //public void Parsing2(string DirName,

    }       //class CvaParser

  }               //Rebecca.Managers
