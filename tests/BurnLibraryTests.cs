/*
 * Tests of BurnLibrary through its public calls, on the IMAPI2 stand-in in stubs/IMAPI2: each test
 * gets its own stand-in folder (IMAPI2_STUB_DIR) with recorder E: holding a blank DVD+R and
 * recorder F: holding no disc. The environment variable and LogWriter are process-wide, so the
 * tests share the "Global" collection and never run beside other tests that set them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using BurnLibrary;
using BurnLibrary.Info;
using BurnLibrary.LogManager;
using BurnLibrary.Manager;
using BurnLibrary.Worker;
using DiscUtils.Iso9660;
using Storage.Interop.IMAPIv2;
using Xunit;

[Collection("Global")]
public class BurnLibraryTests : IDisposable
{
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "BurnLibraryTests_" + Guid.NewGuid().ToString("N"));

    public BurnLibraryTests()
    {
        Directory.CreateDirectory(_dir);
        File.WriteAllLines(Path.Combine(_dir, "E.ini"), new[] {
            "UniqueId=ID-E", @"VolumePath=E:\", "Vendor=Stub", "Product=DVD Writer",
            "Profiles=0x10,0x1B,0x1A,0x2B", "Disc=0x06", "Blank=1", "Sectors=1000", "Speeds=3324", "EraseSeconds=1" });
        File.WriteAllLines(Path.Combine(_dir, "F.ini"), new[] {
            "UniqueId=ID-F", @"VolumePath=F:\", "Vendor=Stub", "Product=BD Writer", "Profiles=0x40,0x43", "Disc=0" });
        Environment.SetEnvironmentVariable("IMAPI2_STUB_DIR", _dir);
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("IMAPI2_STUB_DIR", null);
        Directory.Delete(_dir, true);
    }

    /// <summary>
    /// A worker that records every progress report it is given.
    /// </summary>
    private static BackgroundWorker RecordingWorker(List<ProgressChangedEventArgs> reports)
    {
        var worker = new BackgroundWorker { WorkerReportsProgress = true };
        worker.ProgressChanged += (s, e) => { lock (reports) reports.Add(e); };
        return worker;
    }

    private string WriteFile(string relativePath, string text)
    {
        string path = Path.Combine(_dir, relativePath);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, text);
        return path;
    }

    [Fact]
    public void RecorderListing_GivesEachRecorderWithItsWritableAndRewritableMedia()
    {
        Assert.Equal(0, RecorderManager.GetRecorderInfoList(out List<RecorderInfo> recorders));

        Assert.Equal(new[] { @"E:\", @"F:\" }, recorders.Select(r => r.DriveLetter));
        RecorderInfo e = recorders[0];
        Assert.Equal(("ID-E", "Stub", "DVD Writer"), (e.UniqueID, e.Vendor, e.ProductID));
        e.GetSupportedWritableMediaTypeList(out List<PROFILE_TYPE> writable);
        e.GetSupportedReWritableMediaTypeList(out List<PROFILE_TYPE> rewritable);
        Assert.Equal(new List<PROFILE_TYPE> { PROFILE_TYPE.DVDPlusR, PROFILE_TYPE.DVDPlusRW, PROFILE_TYPE.DVDPlusRDualLayer }, writable);
        Assert.Equal(new List<PROFILE_TYPE> { PROFILE_TYPE.DVDPlusRW }, rewritable);

        Assert.Equal(0, RecorderManager.IsRecorderAvailable("e", out bool available));
        Assert.True(available);
        Assert.Equal(0, RecorderManager.IsDiscInserted("E:", out bool inE));
        Assert.Equal(0, RecorderManager.IsDiscInserted("F", out bool inF));
        Assert.True(inE);
        Assert.False(inF);
    }

    [Fact]
    public void BurnDisc_WritesTheImageToTheDiscAndReportsProgress()
    {
        string a = WriteFile("src/a.txt", "alpha");
        string b = WriteFile("src/sub/b.txt", new string('b', 100000));
        var files = new List<FilePairing> {
            new FilePairing(a, @"\a.txt"),
            new FilePairing(Path.GetDirectoryName(b), @"\sub"),
            new FilePairing(b, @"\sub\deep\b.txt"),
        };
        var reports = new List<ProgressChangedEventArgs>();

        Assert.Equal((int)ERROR_STATUS.DISC_NOT_INSERTED, BurnManager.BurnDisc(new BackgroundWorker(), "F", files, "RECOVERY"));
        // An entry whose source is missing has no target: the list is refused and the disc stays blank.
        var withMissing = new List<FilePairing>(files) { new FilePairing(Path.Combine(_dir, "nope.txt"), @"
ope.txt") };
        Assert.Equal(unchecked((int)0x80070002), BurnManager.BurnDisc(RecordingWorker(reports), "E", withMissing, "MISSING"));
        Assert.Empty(reports);
        Assert.False(File.Exists(Path.Combine(_dir, "E.iso")));
        int ret = BurnManager.BurnDisc(RecordingWorker(reports), "E", files, "RECOVERY");

        // Under Mono DiscFormat2Data.WriteDisc ends, after a successful Write, in its finally's
        // Marshal.FinalReleaseComObject on the stand-in's managed stream, which throws
        // ArgumentException; BurnDisc reports that exception's HRESULT, E_INVALIDARG.
        Assert.Equal(unchecked((int)0x80070057), ret);
        using (FileStream iso = File.OpenRead(Path.Combine(_dir, "E.iso")))
        using (var reader = new CDReader(iso, true))
        {
            Assert.Equal("RECOVERY", reader.VolumeLabel);
            Assert.Equal("alpha", new StreamReader(reader.OpenFile("a.txt", FileMode.Open)).ReadToEnd());
            Assert.Equal(100000, reader.GetFileLength(@"sub\deep\b.txt"));
        }
        lock (reports)
        {
            Assert.NotEmpty(reports);
            Assert.All(reports, r => Assert.Equal((BURN_MEDIA_TASK.WRITING, BURN_ACTION.WritingData),
                                                  (((BurnStatus)r.UserState).task, ((BurnStatus)r.UserState).currentAction)));
            Assert.Equal(100, reports.Last().ProgressPercentage);
        }
        Assert.Contains("Blank=0", File.ReadAllLines(Path.Combine(_dir, "E.ini")));
    }

    [Fact]
    public void EraseDisc_ReportsProgressByTime()
    {
        var reports = new List<ProgressChangedEventArgs>();
        Assert.Equal(0, RecorderManager.GetBurnerObject("E", out MsftDiscFormat2Data burner));
        var eraser = new DiscFormat2Erase(RecordingWorker(reports), burner.Recorder, "Tests", false);

        Assert.Equal(0, eraser.EraseDisc());
        eraser.Dispose();

        lock (reports)
        {
            Assert.Equal(new[] { 0, 100 }, reports.Select(r => r.ProgressPercentage));
            Assert.All(reports, r => Assert.Null(r.UserState));
        }
    }

    [Fact]
    public void TempDir_CreatesAnEmptyFolderAndDeletesItWithReadOnlyContent()
    {
        Assert.Equal(0, TempDir.CreateTempDir(out string tempDir));
        Assert.Empty(Directory.GetFileSystemEntries(tempDir));
        string file = Path.Combine(tempDir, "sub", "f.txt");
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.WriteAllText(file, "x");
        File.SetAttributes(file, FileAttributes.ReadOnly);

        Assert.Equal(0, TempDir.DeleteTempDir(tempDir));
        Assert.False(Directory.Exists(tempDir));
    }

    [Fact]
    public void LogWriter_IndentsOneTabPerLevelAndStopsAtZero()
    {
        string log = Path.Combine(_dir, "test.log");
        for (int i = 0; i < 100; i++) BurnLibrary.LogManager.LogWriter.DecreaseLogLevel();
        BurnLibrary.LogManager.LogWriter.LogPath = log;
        try
        {
            BurnLibrary.LogManager.LogWriter.WriteLog("L0");
            BurnLibrary.LogManager.LogWriter.IncreaseLogLevel();
            BurnLibrary.LogManager.LogWriter.WriteLog("L1");
            BurnLibrary.LogManager.LogWriter.IncreaseLogLevel();
            BurnLibrary.LogManager.LogWriter.WriteLog("L2a\nL2b");
            BurnLibrary.LogManager.LogWriter.DecreaseLogLevel();
            BurnLibrary.LogManager.LogWriter.DecreaseLogLevel();
            BurnLibrary.LogManager.LogWriter.DecreaseLogLevel();
            BurnLibrary.LogManager.LogWriter.WriteLog("B0");
            BurnLibrary.LogManager.LogWriter.IncreaseLogLevel();
            BurnLibrary.LogManager.LogWriter.WriteLog("B1");
            BurnLibrary.LogManager.LogWriter.DecreaseLogLevel();
        }
        finally
        {
            BurnLibrary.LogManager.LogWriter.LogPath = "";
        }

        var indents = File.ReadAllLines(log)
                          .Select(l => Regex.Match(l, @"^\[[^\]]+\] \[\d+\] (\t*)(L0|L1|L2a|L2b|B0|B1)$"))
                          .Where(m => m.Success)
                          .Select(m => m.Groups[2].Value + ":" + m.Groups[1].Length);
        Assert.Equal(new[] { "L0:0", "L1:1", "L2a:2", "L2b:2", "B0:0", "B1:1" }, indents);
    }

    [Fact]
    public void LogWriter_KeepsEveryLineOfThreadsLoggingAtOnce()
    {
        string log = Path.Combine(_dir, "threads.log");
        BurnLibrary.LogManager.LogWriter.LogPath = log;
        try
        {
            var threads = Enumerable.Range(0, 4).Select(t => new System.Threading.Thread(() =>
            {
                for (int i = 0; i < 200; i++) BurnLibrary.LogManager.LogWriter.WriteLog("T" + t + "-" + i);
            })).ToList();
            threads.ForEach(t => t.Start());
            threads.ForEach(t => t.Join());
        }
        finally
        {
            BurnLibrary.LogManager.LogWriter.LogPath = "";
        }

        Assert.Equal(800, File.ReadAllLines(log).Count(l => Regex.IsMatch(l, @"\] T\d-\d+$")));
    }

    [Theory]
    [InlineData(" d ", true, @"d:\")]
    [InlineData("E:", true, @"E:\")]
    [InlineData(@"F:\", true, @"F:\")]
    [InlineData(@"D:\x", false, null)]
    [InlineData("1:", false, null)]
    [InlineData("DE", false, null)]
    [InlineData("E:/", false, null)]
    [InlineData("  ", false, null)]
    [InlineData(null, false, null)]
    public void DriveLetter_AcceptsX_XColon_XColonBackslash(string input, bool valid, string normalized)
    {
        string driveLetter = input;
        Assert.Equal(valid, RecorderInfo.IsDriveLetterValid(ref driveLetter));
        if (valid)
        {
            Assert.Equal(normalized, driveLetter);
        }
    }

    [Theory]
    [InlineData(PROFILE_TYPE.DVDROM, false, false)]
    [InlineData(PROFILE_TYPE.DVDPlusR, true, false)]
    [InlineData(PROFILE_TYPE.DVD_PLUS_R_DL, true, false)]
    [InlineData(PROFILE_TYPE.DVD_MINUS_R_DL_JUMP, true, false)]
    [InlineData(PROFILE_TYPE.DVDPlusRW, true, true)]
    [InlineData(PROFILE_TYPE.BD_RE, true, true)]
    public void Profiles_AreClassifiedWritableAndRewritable(PROFILE_TYPE profile, bool writable, bool rewritable)
    {
        Assert.Equal((writable, rewritable), (DiscInfo.IsWritableMedia(profile), DiscInfo.IsReWritableMedia(profile)));
    }

    [Theory]
    [InlineData(DISC_TYPE.NONE, false, false, "Unknown Media Type")]
    [InlineData(DISC_TYPE.DVDROM, false, false, "DVD-ROM")]
    [InlineData(DISC_TYPE.DVD_DL_PLUS_R, true, false, "DVD+R DL")]
    [InlineData(DISC_TYPE.DVDRAM, true, true, "DVD-RAM")]
    [InlineData(DISC_TYPE.BDRE, true, true, "BD-RE")]
    public void DiscTypes_AreClassifiedAndNamed(DISC_TYPE type, bool writable, bool rewritable, string name)
    {
        var disc = new DiscInfo(type, 0, true, false);
        Assert.Equal((writable, rewritable, name), (disc.IsWritable, disc.IsReWritable, disc.TypeName));
    }

    [Fact]
    public void WriteSpeeds_KeepOnlyNewPositiveValuesInOrder()
    {
        var disc = new DiscInfo(DISC_TYPE.DVDPlusR, 0, true, false);
        Assert.Equal(new[] { true, true, false, false, false }, new[] { 8, 4, 8, 0, -1 }.Select(s => disc.AddSupportedWriteSpeed(s) == 0));
        disc.GetSupportedWriteSpeedList(out List<int> speeds);
        Assert.Equal(new[] { 8, 4 }, speeds);
    }

    [Theory]
    [InlineData(0, 0)]
    [InlineData(1, 2048)]
    [InlineData(2048, 2048)]
    [InlineData(2049, 4096)]
    [InlineData(5000000000, 5000001536)]
    public void FileSizeOnDisc_RoundsUpToWholeSectors(long size, long onDisc)
    {
        Assert.Equal(onDisc, DiscInfo.GetFileSizeOnDisc(size));
    }

    [Theory]
    [InlineData(FileAttributes.ReadOnly | FileAttributes.Archive, FileAttributes.Normal)]
    [InlineData(FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.System, FileAttributes.System)]
    [InlineData(FileAttributes.Hidden | FileAttributes.Directory, FileAttributes.Directory)]
    public void FilePairing_DropsReadOnlyArchiveAndHidden(FileAttributes given, FileAttributes kept)
    {
        string source = WriteFile("a.txt", "a");
        Assert.Equal(kept, new FilePairing(source, @"\sub\a.txt", given).Attribute);
    }

    [Fact]
    public void FilePairing_OfAMissingSource_IsNotBuilt()
    {
        string missing = Path.Combine(_dir, "missing.txt");
        Assert.Null(new FilePairing(missing, @"\a.txt", FileAttributes.Normal).TargetPathName);
        Assert.Null(new FilePairing(missing, @"\a.txt").TargetPathName);
        Assert.Equal(@"\sub", new FilePairing(_dir, @"\sub").TargetPathName);
    }

    [Theory]
    [InlineData("1:", (int)ERROR_STATUS.DRIVE_LETTER_INVALID, (int)ERROR_STATUS.DRIVE_LETTER_INVALID)]
    [InlineData(@"G:\", (int)ERROR_STATUS.RECORDER_NOT_FOUND, 0)]
    public void BadDriveLetterOrMissingRecorder_GivesErrorCodes(string drive, int code, int availableCode)
    {
        Assert.Equal(code, RecorderManager.GetBurnerObject(drive, out MsftDiscFormat2Data burner));
        Assert.Null(burner);
        Assert.Equal(code, RecorderManager.IsDiscInserted(drive, out bool inserted));
        Assert.Equal(code, BurnManager.BurnDisc(new BackgroundWorker(), drive, new List<FilePairing>(), "X"));
        Assert.Equal(availableCode, RecorderManager.IsRecorderAvailable(drive, out bool available));
        Assert.False(available || inserted);
    }
}
