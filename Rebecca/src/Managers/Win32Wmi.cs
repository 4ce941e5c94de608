/*
 * Typed views of the WMI classes of root\CIMV2 that DiskManager and Director read: each class
 * wraps one ManagementObject of System.Management and offers only the properties the program
 * reads. GetInstances enumerates all instances of the class on the local machine.
 * References to other instances (Antecedent, Dependent) come as ManagementPath, whose
 * RelativePath reads e.g. Win32_LogicalDisk.DeviceID="F:".
 */
using System;
using System.Collections.Generic;
using System.Management;

namespace ROOT.CIMV2.Win32
{
    /// <summary>
    /// Enumerates the instances of a root\CIMV2 class.
    /// </summary>
    internal static class WmiClass
    {
        private const string NamespacePath = @"root\CIMV2";

        public static IEnumerable<ManagementObject> GetInstances(string className)
        {
            using (ManagementClass mgmtClass = new ManagementClass(NamespacePath, className, null))
            {
                foreach (ManagementObject instance in mgmtClass.GetInstances())
                {
                    yield return instance;
                }
            }
        }

        /// <summary>
        /// An unsigned 64-bit property, 0 when the instance has no value (e.g. a drive without media).
        /// </summary>
        public static ulong ToUInt64(object value)
        {
            return (value == null) ? 0 : Convert.ToUInt64(value);
        }
    }

    /// <summary>
    /// Win32_DiskDrive: a physical disk.
    /// </summary>
    public class DiskDrive
    {
        private readonly ManagementObject _Object;

        private DiskDrive(ManagementObject instance)
        {
            _Object = instance;
        }

        public static IEnumerable<DiskDrive> GetInstances()
        {
            foreach (ManagementObject instance in WmiClass.GetInstances("Win32_DiskDrive"))
            {
                yield return new DiskDrive(instance);
            }
        }

        /// <summary>
        /// e.g. RelativePath Win32_DiskDrive.DeviceID="\\\\.\\PHYSICALDRIVE1"
        /// </summary>
        public ManagementPath Path { get { return _Object.Path; } }

        /// <summary>
        /// Capacity in bytes.
        /// </summary>
        public ulong Size { get { return WmiClass.ToUInt64(_Object["Size"]); } }

        /// <summary>
        /// e.g. "Removable Media", "Fixed hard disk media".
        /// </summary>
        public string MediaType { get { return (string)_Object["MediaType"]; } }

        /// <summary>
        /// e.g. "USB", "IDE", "SCSI".
        /// </summary>
        public string InterfaceType { get { return (string)_Object["InterfaceType"]; } }

        public string Model { get { return (string)_Object["Model"]; } }
    }

    /// <summary>
    /// Win32_DiskPartition: a partition of a physical disk.
    /// </summary>
    public class DiskPartition
    {
        private readonly ManagementObject _Object;

        private DiskPartition(ManagementObject instance)
        {
            _Object = instance;
        }

        public static IEnumerable<DiskPartition> GetInstances()
        {
            foreach (ManagementObject instance in WmiClass.GetInstances("Win32_DiskPartition"))
            {
                yield return new DiskPartition(instance);
            }
        }

        /// <summary>
        /// e.g. "Disk #2, Partition #0".
        /// </summary>
        public string DeviceID { get { return (string)_Object["DeviceID"]; } }

        /// <summary>
        /// e.g. "Installable File System", "GPT: Basic Data".
        /// </summary>
        public string Type { get { return (string)_Object["Type"]; } }
    }

    /// <summary>
    /// Win32_LogicalDisk: a volume with a drive letter.
    /// </summary>
    public class LogicalDisk
    {
        private readonly ManagementObject _Object;

        private LogicalDisk(ManagementObject instance)
        {
            _Object = instance;
        }

        public static IEnumerable<LogicalDisk> GetInstances()
        {
            foreach (ManagementObject instance in WmiClass.GetInstances("Win32_LogicalDisk"))
            {
                yield return new LogicalDisk(instance);
            }
        }

        /// <summary>
        /// e.g. "F:".
        /// </summary>
        public string DeviceID { get { return (string)_Object["DeviceID"]; } }

        /// <summary>
        /// Capacity in bytes.
        /// </summary>
        public ulong Size { get { return WmiClass.ToUInt64(_Object["Size"]); } }
    }

    /// <summary>
    /// Win32_LogicalDiskToPartition: links a partition (Antecedent) to its volume (Dependent).
    /// </summary>
    public class LogicalDiskToPartition
    {
        private readonly ManagementObject _Object;

        private LogicalDiskToPartition(ManagementObject instance)
        {
            _Object = instance;
        }

        public static IEnumerable<LogicalDiskToPartition> GetInstances()
        {
            foreach (ManagementObject instance in WmiClass.GetInstances("Win32_LogicalDiskToPartition"))
            {
                yield return new LogicalDiskToPartition(instance);
            }
        }

        /// <summary>
        /// The partition, e.g. Win32_DiskPartition.DeviceID="Disk #2, Partition #0".
        /// </summary>
        public ManagementPath Antecedent { get { return new ManagementPath((string)_Object["Antecedent"]); } }

        /// <summary>
        /// The volume, e.g. Win32_LogicalDisk.DeviceID="F:".
        /// </summary>
        public ManagementPath Dependent { get { return new ManagementPath((string)_Object["Dependent"]); } }
    }
}
