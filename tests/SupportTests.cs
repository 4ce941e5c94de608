/*
 * Rebecca's support classes as the program joins them: INIParser on a Unicode file written by the
 * program's own writer (RecoveryMediaInfoManager) and on a plain settings file; CopyFileWrapper
 * under FileManager.Worker_CopyFiles with the progress of the whole job; then the callback's
 * actions, FailIfDestinationExists and the size rounding. RecoverySourceRule is not tested: its
 * roots in RecoveryPartitionManager are drive roots found by Windows flag files. LogManager logs on
 * every call, so these share the Global collection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using BurnLibrary.Info;
using Rebecca;
using Rebecca.Managers;
using Rebecca.Units;
using Xunit;

[Collection("Global")]
public class SupportTests : IDisposable
{
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "support-" + Guid.NewGuid().ToString("N"));

    public SupportTests() => Directory.CreateDirectory(_dir);

    public void Dispose()
    {
        // The copies are made read-only (folders too), so clear that before deleting.
        foreach (string p in Directory.GetFileSystemEntries(_dir, "*", SearchOption.AllDirectories))
            File.SetAttributes(p, File.GetAttributes(p) & FileAttributes.Directory | FileAttributes.Normal);
        Directory.Delete(_dir, true);
    }

    private string MakeFile(string name, int size)
    {
        string path = Path.Combine(_dir, name);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        var bytes = new byte[size];
        new Random(size).NextBytes(bytes);
        File.WriteAllBytes(path, bytes);
        return path;
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void IniParser_ReadsUnicodeDatAndPlainIni(bool unicode)
    {
        string path = Path.Combine(_dir, "Info.dat");
        string[] lines = { "[General]", "Size=1", "", "[Disk0]", "Key=install.swm", " Size = 123 " };
        if (unicode)
            foreach (string line in lines) RecoveryMediaInfoManager.AppendStringToInfoDat(line, path);
        else
            File.WriteAllLines(path, lines);
        Assert.Equal(unicode, File.ReadAllBytes(path)[0] == 0xFF);   // UTF-16 LE byte order mark

        var ini = new INIParser(path);
        Assert.Equal("123", ini.Read("disk0", "SIZE"));
        Assert.Equal("1", ini.Read("General", "Size"));
        Assert.Null(ini.Read("General", "Key"));
        Assert.Null(ini.Read("Disk1", "Size"));
        Assert.Null(new INIParser(path + ".none").Read("Disk0", "Size"));
    }

    [Fact]
    public void WorkerCopyFiles_CopiesWithProgressOfWholeJob()
    {
        string a = MakeFile("src/a.bin", (5 << 20) / 2), b = MakeFile("src/b.bin", 1000);
        string ta = Path.Combine(_dir, "dst", "sub", "a.bin"), tb = Path.Combine(_dir, "dst", "b.bin");
        Directory.CreateDirectory(Path.GetDirectoryName(ta));   // Mono cannot set attributes of a folder Worker_CopyFiles creates
        var progress = new List<ProgressInfo>();
        var worker = new BackgroundWorker { WorkerReportsProgress = true };
        worker.ProgressChanged += (s, e) => progress.Add((ProgressInfo)e.UserState);

        Assert.True(FileManager.Worker_CopyFiles(worker, new List<FilePairing> {
            new FilePairing(a, ta, FileAttributes.Normal), new FilePairing(b, tb, FileAttributes.Normal) }));

        Assert.Equal(File.ReadAllBytes(a), File.ReadAllBytes(ta));
        Assert.Equal(File.ReadAllBytes(b), File.ReadAllBytes(tb));
        Assert.All(progress, p => Assert.Equal(PROGRESS_STAGE.COPY_FILE, p.Stage));
        Assert.Equal(new double[] { 40, 80, 100, 100 }, progress.Select(p => p.Percentage));
    }

    [Fact]
    public void CopyFailures_AreReportedAsFailure()
    {
        string a = MakeFile("src/a.bin", 10);
        // The copy itself fails (its folder is missing), so there is no destination to mark.
        Assert.False(FileManager.Worker_ClassicCopyFile(null, a, Path.Combine(_dir, "none", "a.bin"), 10, 0));
        // The target's folder cannot be made, as a file stands in its place.
        string blocker = MakeFile("blocker", 1);
        Assert.False(FileManager.Worker_CopyFiles(null, new List<FilePairing> {
            new FilePairing(a, Path.Combine(blocker, "sub", "a.bin"), FileAttributes.Normal) }));
    }

    [Fact]
    public void LogManager_ThatCannotOpenItsFile_LetsOtherThreadsLog()
    {
        var field = typeof(LogManager).GetField("FilePathName", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
        object path = field.GetValue(null);
        field.SetValue(null, _dir);     // a folder: the log file cannot be opened
        try
        {
            LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, "not written");
            var other = new System.Threading.Thread(() => LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, "other thread"));
            other.Start();
            Assert.True(other.Join(5000));
        }
        finally
        {
            field.SetValue(null, path);
        }
    }

    // Continue and Quiet copy all of it (Quiet without further calls); Cancel deletes the
    // destination; Stop leaves the first block.
    [Theory]
    [InlineData(CopyFileCallbackAction.Continue, true, 3, 5 << 19)]
    [InlineData(CopyFileCallbackAction.Quiet, true, 1, 5 << 19)]
    [InlineData(CopyFileCallbackAction.Cancel, false, 1, -1)]
    [InlineData(CopyFileCallbackAction.Stop, false, 1, 1 << 20)]
    public void CopyFile_FollowsCallbackAction(CopyFileCallbackAction action, bool copied, int calls, long destLength)
    {
        var src = new FileInfo(MakeFile("a.bin", 5 << 19));
        var dest = new FileInfo(Path.Combine(_dir, "b.bin"));
        var seen = new List<long>();

        bool result = CopyFileWrapper.CopyFile(null, src, dest, CopyFileOptions.None,
            (w, s, d, state, total, done) => { seen.Add(done - (long)state); return action; }, 7L, 10, 7);

        Assert.Equal(copied, result);
        Assert.Equal(calls, seen.Count);
        Assert.Equal(1 << 20, seen[0]);
        Assert.Equal(destLength, File.Exists(dest.FullName) ? new FileInfo(dest.FullName).Length : -1);
    }

    [Fact]
    public void CopyFile_FailIfDestinationExists_KeepsDestination()
    {
        var src = new FileInfo(MakeFile("a.bin", 10));
        var dest = new FileInfo(MakeFile("b.bin", 3));

        Assert.False(CopyFileWrapper.CopyFile(null, src, dest, CopyFileOptions.FailIfDestinationExists, null, null, 10, 0));
        Assert.Equal(3, new FileInfo(dest.FullName).Length);
        Assert.True(CopyFileWrapper.CopyFile(null, src, dest, CopyFileOptions.None, null, null, 10, 0));
        Assert.Equal(File.ReadAllBytes(src.FullName), File.ReadAllBytes(dest.FullName));
    }

    // Sizes round up: a medium must hold all of it.
    [Theory]
    [InlineData(32L << 30, 32L << 10, 32)]
    [InlineData((32L << 30) + 1, (32L << 10) + 1, 33)]
    [InlineData(0, 0, 0)]
    public void ByteToMBAndGB_RoundUp(long bytes, long mb, long gb)
    {
        Assert.Equal(mb, UnitConvert.ByteToMB(bytes));
        Assert.Equal(gb, UnitConvert.ByteToGB(bytes));
    }
}
