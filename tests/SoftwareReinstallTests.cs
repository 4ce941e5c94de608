/*
 * Software reinstall through Director as SoftwareReinstallPage and SwListBoxItem call it: the query
 * over a made-up software root of cva folders (sorted as the page sorts it) and the silent install
 * of a made-up installer (an sh script) with its pass codes and return codes. The program builds
 * Windows paths with backslashes, so the trees here hold only what Mono can see: absolute installer
 * paths in the cva, and an installer path whose last separator is the backslash CommandManager cuts
 * the working folder at (Mono maps it to '/' when it starts the process).
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Rebecca;
using Rebecca.Units;
using Xunit;

[Collection("Global")]
public class SoftwareReinstallTests : IDisposable
{
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "swr-" + Guid.NewGuid().ToString("N"));

    public SoftwareReinstallTests() { Directory.CreateDirectory(_dir); }

    public void Dispose() { Directory.Delete(_dir, true); }

    /// <summary>Writes an executable sh script that exits with the given code.</summary>
    private string Installer(string path, int exitCode)
    {
        File.WriteAllText(path, "#!/bin/sh\nexit " + exitCode + "\n");
        Process.Start("chmod", "+x \"" + path + "\"").WaitForExit();
        return path;
    }

    private void Cva(string folder, string type, string titles, string exe, string extra = "")
    {
        string dir = Path.Combine(_dir, "root", folder);
        Directory.CreateDirectory(dir);
        File.WriteAllText(Path.Combine(dir, folder + ".cva"), string.Join("\r\n",
            "[General]", "Type=" + type, "Version=1.0", "VendorVersion=2.1", "",
            "[Software Title]", titles, "", "[US.Software Description]", "About " + folder, "",
            "[Install Execution]", "SilentInstall=" + exe, extra, ""));
    }

    [Fact]
    public void QueryListsEveryCvaFolderWithItsTypeAndValidity()
    {
        string exe = Installer(Path.Combine(_dir, "setup.sh"), 0);
        Cva("Zeta", "APP", "US=Zeta Player\r\nZZ=Zeta Other", exe + " -s /q", "\r\n[ReturnCode]\r\n3010:SUCCESS:REBOOT");
        Cva("Alpha", "app", "US=Alpha Suite", exe);
        Cva("Audio", "DRIVER", "US=Audio Driver", exe);
        Cva("Bios", "HPUPDATE", "US=Bios Update", exe);
        Cva("Misc", "TOOL", "US=Misc Tool", exe);
        Cva("NoExe", "APP", "US=Missing Setup", Path.Combine(_dir, "missing.exe"));
        Cva("OtherLang", "APP", "ZZ=Only Other", exe);
        Cva("Skipped", "APP", "US=Skipped App", exe);

        var rule = new SoftwareSourceRule { Root = Path.Combine(_dir, "root") };
        rule.IgnoreFolders.Add("SKIPPED");
        var e = new DoWorkEventArgs(rule);
        Director.Worker_QuerySoftware(null, e);
        var list = (List<SoftwareEntry>)e.Result;
        list.Sort(SoftwareEntry.CompareSoftwareEntry);

        // sorted as the page sorts: by type, then title; the other-language cva has no title here
        Assert.Equal(new[] { "APP::False", "APP:Alpha Suite:True", "APP:Missing Setup:False", "APP:Zeta Player:True",
                             "DRIVER:Audio Driver:True", "HPUPDATE:Bios Update:True", "UNKNOWN:Misc Tool:True" },
                     list.Select(s => s.SwType + ":" + s.Title + ":" + s.IsValid).ToArray());

        SoftwareEntry zeta = list.Single(s => s.Title == "Zeta Player");
        Assert.Equal(new object[] { exe, "-s /q", "2.1", "About Zeta", true, null },
                     new object[] { zeta.SilentInstallExe, zeta.SilentInstallPara, zeta.VendorVer, zeta.Description, zeta.MonitorChildProc, zeta.PassCodeList });
        Assert.Equal(new[] { "3010:SUCCESS:REBOOT" }, zeta.ReturnCodeList);
        Assert.Null(list.Single(s => s.Title == "Alpha Suite").ReturnCodeList);
    }

    [Theory]
    [InlineData(0, null, null, 0)]
    [InlineData(7, null, null, 7)]          // plain exit code
    [InlineData(5, "5,6", null, 0)]         // a pass code counts as success
    [InlineData(7, "5,6", null, 7)]
    [InlineData(5, null, "5:SUCCESS:REBOOT", 0)]   // a SUCCESS return code counts as success
    [InlineData(6, null, "5:SUCCESS,6:FAILURE", 6)]
    [InlineData(5, "5", "4:SUCCESS", 5)]    // return codes, when listed, decide over pass codes
    [InlineData(-1, null, null, -1)]        // installer missing: -1
    public void InstallReportsTheExitCodeAfterPassAndReturnCodes(int exitCode, string passCodes, string returnCodes, int expected)
    {
        Directory.CreateDirectory(Path.Combine(_dir, "inst"));
        string exe = Path.Combine(_dir, "inst") + "\\setup.sh";
        if (exitCode >= 0) Installer(Path.Combine(_dir, "inst", "setup.sh"), exitCode);

        var entry = new SoftwareEntry
        {
            Title = "Made-up", SilentInstallExe = exe, SilentInstallPara = "-s", MonitorChildProc = false,
            IgnorePNameList = new List<string>(),
            PassCodeList = passCodes?.Split(',').Select(int.Parse).ToList(),
            ReturnCodeList = returnCodes?.Split(',').ToList(),
        };
        var e = new DoWorkEventArgs(entry);
        Director.Worker_InstallSoftware(null, e);

        Assert.Equal(expected, (int)e.Result);
    }

    [Fact]
    public void InstallReplacesEachVariableOnceAndKeepsAnUnpairedPercentSign()
    {
        Directory.CreateDirectory(Path.Combine(_dir, "inst"));
        string args = Path.Combine(_dir, "args.txt");
        File.WriteAllText(Path.Combine(_dir, "inst", "setup.sh"), "#!/bin/sh\necho \"$@\" > \"" + args + "\"\n");
        Process.Start("chmod", "+x \"" + Path.Combine(_dir, "inst", "setup.sh") + "\"").WaitForExit();
        Environment.SetEnvironmentVariable("REBECCA_TEST_VAR", "a%b");
        try
        {
            var entry = new SoftwareEntry
            {
                Title = "Made-up", SilentInstallExe = Path.Combine(_dir, "inst") + "\\setup.sh", SilentInstallPara = "%REBECCA_TEST_VAR% 100%",
                MonitorChildProc = false, IgnorePNameList = new List<string>(),
            };
            var e = new DoWorkEventArgs(entry);
            Director.Worker_InstallSoftware(null, e);

            Assert.Equal(0, (int)e.Result);
            Assert.Equal("a%b 100%", File.ReadAllText(args).Trim());
        }
        finally
        {
            Environment.SetEnvironmentVariable("REBECCA_TEST_VAR", null);
        }
    }
}
