/*
 * Declares two delegate signatures for a call that takes a directory name, a language and a system
 * id, and hands back what it read either as separate out values or as one list.
 */
namespace Rebecca.Managers
{
    using Microsoft.Win32.SafeHandles;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO.Compression;
    using System.Management;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Controls;
    
    /// <summary>
    /// Any method bound to this delegate must assign every out parameter before it returns, so it
    /// has to fill each field even when IsValid comes back false.
    /// </summary>
    public delegate void CvaParserCaller(string DirName, string Lang, string SysID, out bool IsValid, out string CvaPathName, out string Title, out string Ver, out string VendorVer, out string SWType, out string Description, out string SilentInstallExe, out string SilentInstallPara, out bool IsSilentInstallExeExisting, out bool RunFromHDD, out bool MonitorChildProc, out List<string> IgnoreList, out bool ForceShutDown, out List<int> PassCodeList, out List<string> ReturnCodeList);

    /// <summary>
    /// Takes the same three inputs as CvaParserCaller, but returns its results as one list of
    /// CvaResult instead of separate out values.
    /// </summary>
    public delegate void CvaParserCaller2(string DirName, string Lang, string SysID, out List<CvaResult> Result);
}
