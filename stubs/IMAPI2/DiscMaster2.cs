/*
 * Stands in for IMAPI2's MsftDiscMaster2, which lists the unique ids of the machine's optical
 * recorders, and MsftDiscRecorder2, which opens one of them by id and tells what it is. Both read
 * the drive files described in StubSetting.cs.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace Storage.Interop.IMAPIv2
{
    /// <summary>
    /// Stands in for MsftDiscMaster2: the recorders present when the object is made.
    /// </summary>
    public class MsftDiscMaster2
    {
        private readonly string[] _uniqueIds = StubDrive.ReadAll().Select(d => d.Get("UniqueId")).ToArray();

        public int Count
        {
            get { return _uniqueIds.Length; }
        }

        public string this[int index]
        {
            get { return _uniqueIds[index]; }
        }
    }

    /// <summary>
    /// Stands in for MsftDiscRecorder2.
    /// </summary>
    public class MsftDiscRecorder2
    {
        internal StubDrive Drive { get; private set; }

        /// <summary>
        /// Opens the recorder with this unique id; an unknown id fails as IMAPI2 does, with a
        /// COM error.
        /// </summary>
        public void InitializeDiscRecorder(string recorderUniqueId)
        {
            StubDrive drive = StubDrive.Find(recorderUniqueId);
            if (drive == null)
            {
                // HRESULT_FROM_WIN32(ERROR_NOT_FOUND)
                throw new COMException("No recorder has this unique id.", unchecked((int)0x80070490));
            }
            Drive = drive;
        }

        public string ActiveDiscRecorder
        {
            get { return Drive.Get("UniqueId"); }
        }

        public string VendorId
        {
            get { return Drive.Get("Vendor"); }
        }

        public string ProductId
        {
            get { return Drive.Get("Product"); }
        }

        public object[] VolumePathNames
        {
            get { return new object[] { Drive.Get("VolumePath") }; }
        }

        /// <summary>
        /// The MMC profiles the drive supports, as boxed numbers.
        /// </summary>
        public object[] SupportedProfiles
        {
            get { return Drive.GetNumbers("Profiles").Cast<object>().ToArray(); }
        }
    }
}
