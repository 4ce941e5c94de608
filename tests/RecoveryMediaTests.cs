/*
 * Recovery media creation through Director as CreatingRecoveryMediaPage runs it, on the IMAPI2
 * stand-in (IMAPI2_STUB_DIR): the discs of a DVD set from a made-up dat file (the format
 * RecoveryMediaRequirement.MediaCount writes, at its fixed place next to the program), each file
 * whole, burned to the stand-in; the copy-and-verify step of the USB flash drive; the status record
 * after a piece; the detection of the next blank disc; then the failure branches. The recovery partition's Windows paths cannot be
 * seen here, so the dat's sources are absolute paths and the drive root in front of them is empty.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using BurnLibrary.Info;
using DiscUtils.Iso9660;
using Rebecca;
using Rebecca.Managers;
using Rebecca.Units;
using Xunit;
using E_REPORT = Rebecca.Director.E_REPORT;

[Collection("Global")]
public class RecoveryMediaTests : IDisposable
{
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "rm-" + Guid.NewGuid().ToString("N"));
    private readonly string _stub;
    private readonly List<ProgressChangedEventArgs> _reports = new List<ProgressChangedEventArgs>();
    private readonly BackgroundWorker _worker = new BackgroundWorker { WorkerReportsProgress = true };

    public RecoveryMediaTests()
    {
        _stub = Path.Combine(_dir, "stub");
        Directory.CreateDirectory(_stub);
        Recorder("E", "0x06", 1);   // blank DVD+R
        Recorder("F", "0", 0);      // no disc
        Recorder("G", "0x06", 0);   // written DVD+R
        Recorder("H", "0x12", 1);   // blank BD-R
        Environment.SetEnvironmentVariable("IMAPI2_STUB_DIR", _stub);
        _worker.ProgressChanged += (s, e) => { lock (_reports) _reports.Add(e); };
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("IMAPI2_STUB_DIR", null);
        foreach (RecoveryMediaRequirement.MEDIA_TYPE type in Enum.GetValues(typeof(RecoveryMediaRequirement.MEDIA_TYPE)))
            File.Delete(new RecoveryMediaRequirement(type).DatName);
        Directory.Delete(_dir, true);
    }

    private void Recorder(string letter, string disc, int blank)
    {
        File.WriteAllLines(Path.Combine(_stub, letter + ".ini"), new[] {
            "UniqueId=ID-" + letter, "VolumePath=" + letter + @":\", "Vendor=Stub", "Product=Writer",
            "Profiles=0x1B,0x2B,0x41", "Disc=" + disc, "Blank=" + blank, "Sectors=20000", "Speeds=3324" });
    }

    private string MakeFile(string name, int length)
    {
        string path = Path.Combine(_dir, name);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        var bytes = new byte[length];
        new Random(length).NextBytes(bytes);
        File.WriteAllBytes(path, bytes);
        return path;
    }

    /// <summary>A Unicode dat file with one [DiskN] section per disc, as MediaCount writes it.</summary>
    private string Dat(string path, params string[][] discs)
    {
        var sb = new StringBuilder();
        for (int n = 0; n < discs.Length; n++)
        {
            sb.AppendLine().AppendLine("[Disk" + n + "]").AppendLine("Key=k");
            for (int k = 0; k < discs[n].Length / 2; k++)
                sb.AppendLine("source" + (k + 1) + "=" + discs[n][2 * k]).AppendLine("target" + (k + 1) + "=" + discs[n][2 * k + 1]);
        }
        sb.AppendLine().AppendLine("[MediaCount]").AppendLine("Count=" + discs.Length);
        File.WriteAllText(path, sb.ToString(), Encoding.Unicode);
        return path;
    }

    private PROGRESS_STAGE[] Stages()
    {
        lock (_reports) return _reports.Select(r => r.UserState).OfType<ProgressInfo>().Select(p => p.Stage).Distinct().ToArray();
    }

    [Fact]
    public void DiscPieces_FromTheDat_AreBurnedWholeThroughBurnLibrary()
    {
        // The plan puts install.swm whole on disc 1, larger than a DVD less the PE's 800 MB
        // (a sparse file, so no disk space is used).
        string swm = MakeFile("rp/preload/install.swm", 0);
        long big = (4284 - 800 + 1) * 1024L * 1024L;
        using (FileStream f = File.OpenWrite(swm)) f.SetLength(big);
        string swm2 = MakeFile("rp/preload/install2.swm", 3000);
        string boot = MakeFile("rp/boot/bcd", 100);
        string dat = Dat(Path.Combine(_dir, "dvd.bin"), new[] { boot, @"\boot\bcd", swm, @"\install.swm" }, new[] { swm2, @"\install2.swm" });

        Assert.Equal(E_REPORT.SUCCESS, Director.PrepareDiscFiles(_worker, dat, 1, "", out List<FilePairing> files));
        FilePairing whole = files.Single(f => f.TargetPathName == @"\install.swm");
        Assert.Equal((swm, big), (whole.SourcePathName, new FileInfo(whole.SourcePathName).Length));

        // The disc worker's steps, as far as Mono can see them (Info.dat reads the recovery
        // partition's Windows paths): the 2nd disc's files from the dat, then the burn.
        Assert.Equal(E_REPORT.SUCCESS, Director.PrepareDiscFiles(_worker, dat, 2, "", out files));
        // Under Mono the burn call ends in Marshal.FinalReleaseComObject on the stand-in's stream
        // (a host limit, see BurnLibraryTests), so the disc is written but reported as failed.
        Assert.Equal(E_REPORT.FAIL_BURNING, Director.BurnDiscFiles(_worker, "E", files, 2));

        using (FileStream iso = File.OpenRead(Path.Combine(_stub, "E.iso")))
        using (var reader = new CDReader(iso, true))
        {
            Assert.Equal("RECOVERY2", reader.VolumeLabel);
            Assert.Equal(3000, reader.GetFileLength("install2.swm"));
            Assert.False(reader.FileExists(@"boot\bcd"));
        }
        Assert.Equal(new[] { PROGRESS_STAGE.SPLIT_FILE, PROGRESS_STAGE.BURN_DISC }, Stages());
        lock (_reports) Assert.Contains(_reports, r => r.UserState is BurnStatus && r.ProgressPercentage == 100);
    }

    [Fact]
    public void FlashDriveCopy_CopiesAndVerifiesWithProgress()
    {
        string a = MakeFile("rp/Recovery/a.bin", 200000), b = MakeFile("rp/b.txt", 5);
        string usb = Directory.CreateDirectory(Path.Combine(_dir, "usb", "Recovery")).Parent.FullName;
        var files = new List<FilePairing> {
            new FilePairing(a, Path.Combine(usb, "Recovery", "a.bin"), FileAttributes.Normal, 200000),
            new FilePairing(b, Path.Combine(usb, "b.txt"), FileAttributes.Normal, 5) };

        Assert.Equal(E_REPORT.SUCCESS, Director.CopyAndVerifyFiles(_worker, files));

        Assert.Equal(File.ReadAllBytes(a), File.ReadAllBytes(Path.Combine(usb, "Recovery", "a.bin")));
        Assert.Equal(new[] { PROGRESS_STAGE.COPY_FILE, PROGRESS_STAGE.VERIFY_FILE }, Stages());
        lock (_reports) Assert.Equal(100, _reports.Last().ProgressPercentage);
    }

    [Fact]
    public void StatusRecord_AfterAPiece_IsWrittenAndReadBack()
    {
        Dat(RecoveryMediaRequirement.DatDVD, new[] { "x", "y" }, new[] { "x", "y" }, new[] { "x", "y" });
        string cwd = Environment.CurrentDirectory;
        string written = AppDomain.CurrentDomain.BaseDirectory + "RMCStatus.bin";   // as the manager builds it
        Environment.CurrentDirectory = _dir;   // the other places are Windows paths, relative here
        try
        {
            Director.RecordCompletedPiece(new RecoveryMediaRequirement(RecoveryMediaRequirement.MEDIA_TYPE.DVD), 2);
            RecoveryMediaCreationStatusManager.SetStatus(new RecoveryMediaRequirement(RecoveryMediaRequirement.MEDIA_TYPE.USB_FLASH_DRIVE), 1);
            RecoveryMediaCreationStatusManager.ReadStatusFromMachine();

            RecoveryMediaCreationStatus status = RecoveryMediaCreationStatusManager.GetStatus();
            Assert.Equal((RecoveryMediaRequirement.MEDIA_TYPE.DVD, 3, 2), (status._mediaType, status._totalMediaCount, status._lastCompletePiece));
            Assert.True(File.Exists(written));
        }
        finally
        {
            Environment.CurrentDirectory = cwd;
            File.Delete(written);
        }
    }

    [Fact]
    public void DetectInsertedMedia_GivesTheBlankDiscsOfTheSetsType()
    {
        Dat(RecoveryMediaRequirement.DatDVD, new[] { "x", "y" }, new[] { "x", "y" });
        foreach (var (type, letter, disc) in new[] { (RecoveryMediaRequirement.MEDIA_TYPE.BD, "H", DISC_TYPE.BDR),
                                                     (RecoveryMediaRequirement.MEDIA_TYPE.DVD, "E", DISC_TYPE.DVD_PLUS_R) })
        {
            RecoveryMediaCreationStatusManager.SetStatus(new RecoveryMediaRequirement(type), 1);
            var e = new DoWorkEventArgs(null);
            Director.Worker_DetectInsertedMedia(null, e);

            var match = (List<object>)Assert.Single((List<object>)e.Result);
            Assert.Equal(new object[] { letter, DriveType.CDRom, disc }, match);
        }
    }

    [Fact]
    public void Requirements_WithoutSplitImage_PlanTheFirstDiscOfEachType()
    {
        // No recovery partition here, so no install.swm: disc 1 carries the first disc's files
        // alone. The DVD plan cached before is not taken for the other disc types.
        Dat(RecoveryMediaRequirement.DatDVD, new[] { "x", "y" }, new[] { "x", "y" }, new[] { "x", "y" });
        var e = new DoWorkEventArgs(null);
        Director.Worker_GetRecoveryMediaRequirement(null, e);

        Assert.Equal(new[] { 1, 3, 1, 1 }, ((List<RecoveryMediaRequirement>)e.Result).Select(r => r.MediaCount));
        string bd = new RecoveryMediaRequirement(RecoveryMediaRequirement.MEDIA_TYPE.BD).DatName;
        Assert.Contains("[Disk0]", File.ReadAllText(bd, Encoding.Unicode));
    }

    [Theory]
    [InlineData("boot sector")]
    [InlineData("missing source")]
    [InlineData("empty section")]
    [InlineData("verify mismatch")]
    [InlineData("copy missing")]
    [InlineData("no recorder")]
    public void FailureBranches(string branch)
    {
        string a = MakeFile("a.bin", 100);
        string copy = Path.Combine(_dir, "copy.bin");
        File.WriteAllBytes(copy, new byte[100]);
        var pair = new List<FilePairing> { new FilePairing(a, copy, FileAttributes.Normal) };
        string dat = Dat(Path.Combine(_dir, "d.bin"), new[] { Path.Combine(_dir, "gone.swm"), @"\gone.swm" });
        List<FilePairing> files;
        switch (branch)
        {
            case "boot sector":
                // The USB flash drive's last step fails when the boot-sector tool does, and only then.
                // The tool, which closes its output before it exits, lies where the program looks:
                // the base folder and "Tools\<bits>\BOOTSECT.EXE", joined as the program joins them.
                string tool = AppDomain.CurrentDomain.BaseDirectory + Path.Combine("Tools", MachineManager.OSBit.ToString(), "BOOTSECT.EXE");
                Directory.CreateDirectory(Path.GetDirectoryName(tool));
                try
                {
                    foreach (int code in new[] { 1, 0 })
                    {
                        File.WriteAllText(tool, "#!/bin/sh\nexec >&-\nsleep 0.3\nexit " + code + "\n");
                        System.Diagnostics.Process.Start("chmod", "+x \"" + tool + "\"").WaitForExit();
                        Assert.Equal(code == 0, DiskManager.UpdateBootSect(@"E:\"));
                    }
                }
                finally { File.Delete(tool); }
                break;
            case "missing source":
                Assert.Equal(E_REPORT.FAIL_PREPARING, Director.PrepareDiscFiles(_worker, dat, 1, "", out files)); break;
            case "empty section":
                Assert.Equal(E_REPORT.FAIL_PREPARING, Director.PrepareDiscFiles(_worker, dat, 2, "", out files)); break;
            case "verify mismatch":
                Assert.Equal(E_REPORT.FAIL_VERIFYING, Director.VerifyFiles(_worker, pair)); break;
            case "copy missing":
                File.Delete(a);
                Directory.CreateDirectory(Path.Combine(_dir, "usb"));
                Assert.Equal(E_REPORT.FAIL_VERIFYING, Director.CopyAndVerifyFiles(_worker, new List<FilePairing> {
                    new FilePairing(copy, Path.Combine(_dir, "usb", "a.bin"), FileAttributes.Normal), pair[0] })); break;
            case "no recorder":
                Environment.SetEnvironmentVariable("IMAPI2_STUB_DIR", null);
                Assert.Equal(E_REPORT.FAIL_BURNING, Director.BurnDiscFiles(_worker, "E", pair, 1));
                var e = new DoWorkEventArgs(null);
                Director.Worker_DetectInsertedMedia(null, e);
                Assert.Empty((List<object>)e.Result); break;
        }
    }

    [Theory]
    [InlineData("SCSI", "Removable Media", "Flash", MediaNomination.NOT_USB)]
    [InlineData("USB", "Removable Media", "Stick", MediaNomination.USB_FLASH_DRIVE_CANON)]
    [InlineData("USB", "External hard disk media", "USB Flash Disk", MediaNomination.USB_FLASH_DRIVE_OTHER)]
    [InlineData("USB", "External hard disk media", "Portable HDD", MediaNomination.USB_HARD_DISK)]
    public void FixedDriveRating(string interfaceType, string mediaType, string model, MediaNomination expected)
    {
        Assert.Equal(expected, Director.RateDisk(interfaceType, mediaType, model));
    }
}
