/*
 * Director's menu checks, the recovery-partition removal and the steps of the restart into system
 * recovery, as far as they run under Mono: the Windows tools and the recovery partition are
 * absent here, so the checks must answer "off" and the workers must fail cleanly.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using Rebecca;
using Rebecca.Managers;
using Xunit;

/// <summary>
/// The Global collection keeps these tests from running in parallel with the other Global tests,
/// since they set static state such as MachineManager.NextBootFromRP.
/// </summary>
[Collection("Global")]
public class DirectorTests
{
    /// <summary>
    /// Calls a DoWork handler directly with a null sender and returns whatever it stored in Result,
    /// so workers are tested without a BackgroundWorker thread.
    /// </summary>
    private static object Run(DoWorkEventHandler handler, object argument = null)
    {
        DoWorkEventArgs e = new DoWorkEventArgs(argument);
        handler(null, e);
        return e.Result;
    }

    [Fact]
    public void MenuChecksTurnOffWhatThisMachineLacks()
    {
        Assert.Equal(false, Run(Director.Worker_IsMSSystemRefreshEnabled));
        Assert.Equal(false, Run(Director.Worker_IsSystemRecoveryEnabled));
        Assert.Equal(false, Run(Director.Worker_IsMSSystemRestoreEnabled));
        Assert.Equal(false, Run(Director.Worker_IsRemoveRPEnabled));
        Assert.Equal(false, Run(Director.Worker_IsContactInfoShowing));
        // Contact info is the one check expected to be enabled, even though it is not showing.
        Assert.Equal(true, Run(Director.Worker_IsContactInfoEnabled));
        Assert.True(Director.Worker_IsNoRpImage());
        Assert.True(Director.Worker_DisableMSR());
    }

    [Fact]
    public void RemovalWithoutRecoveryPartitionFails()
    {
        Assert.Equal(false, Run(Director.Worker_RemoveRecoveryPartition));
    }

    [Fact]
    public void RemoveScriptDeletesHighestPartitionFirstThenExtendsSystemVolume()
    {
        // Each pair is (disk, partition): disk 0 holds partitions 4 and 5, disk 1 holds partition
        // 2.
        List<KeyValuePair<int, int>> partitions = new List<KeyValuePair<int, int>>
        {
            new KeyValuePair<int, int>(0, 4), new KeyValuePair<int, int>(1, 2), new KeyValuePair<int, int>(0, 5),
        };
        // Expected order: disk 0 before disk 1, and within a disk the higher partition first (5,
        // then 4); the volume letter C comes from the root path C:\.
        Assert.Equal(new[]
        {
            "Sel Disk 0", "Sel Part 5", "Del Part Override",
            "Sel Disk 0", "Sel Part 4", "Del Part Override",
            "Sel Disk 1", "Sel Part 2", "Del Part Override",
            "Sel Vol C", "Extend",
        }, Director.GetRemoveRPScript(partitions, @"C:\"));
    }

    [Theory]
    [InlineData("Details for image : x.swm\r\n\r\nIndex : 1\r\nEdition : Professional\r\nName : Windows\r\n", "Professional")]
    [InlineData("Error: 2\r\n\r\nThe system cannot find the file specified.\r\n", "")]
    public void ImageEditionIsReadFromDismOutput(string output, string edition)
    {
        Assert.Equal(edition, Director.GetEdition(output));
    }

    [Fact]
    public void NextBootIsNotSetWhenREAgentCCannotRun()
    {
        // Set to true first, so the later check shows the failed call clears the flag rather than
        // finding it already false.
        MachineManager.NextBootFromRP = true;
        Assert.False(Director.SetNextBootIntoRecovery());
        Assert.False(MachineManager.NextBootFromRP);
        Assert.False(Director.IsSystemUpgraded());
    }
}
