/*
 * Stands in for IMAPI2's data writer (IDiscFormat2Data, MsftDiscFormat2Data and its class). The
 * media properties come from the recorder's drive file. Write reads the image stream sector by
 * sector into "NAME.iso" beside the drive file, raising Update as it goes, and marks the disc as
 * no longer blank.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace Storage.Interop.IMAPIv2
{
    /// <summary>
    /// Stands in for IDiscFormat2Data.
    /// </summary>
    public interface IDiscFormat2Data
    {
        MsftDiscRecorder2 Recorder { get; set; }
        string ClientName { get; set; }
        bool ForceMediaToBeClosed { get; set; }
        BurnVerificationLevel BurnVerificationLevel { get; set; }
        IMAPI_MEDIA_PHYSICAL_TYPE CurrentPhysicalMediaType { get; }
        Format2DataMediaState CurrentMediaStatus { get; }
        bool MediaHeuristicallyBlank { get; }
        int TotalSectorsOnMedia { get; }
        object[] SupportedWriteSpeeds { get; }
        void SetWriteSpeed(int RequestedSectorsPerSecond, bool RotationTypeIsPureCAV);
        void Write(IStream data);
    }

    /// <summary>
    /// Stands in for MsftDiscFormat2Data, with its Update event.
    /// </summary>
    public interface MsftDiscFormat2Data : IDiscFormat2Data
    {
        event IMAPIEventHandlerDelegate<IDiscFormat2Data, IDiscFormat2DataEventArgs> Update;
    }

    /// <summary>
    /// Stands in for MsftDiscFormat2DataClass.
    /// </summary>
    public class MsftDiscFormat2DataClass : MsftDiscFormat2Data
    {
        private const int SECTOR_SIZE = 2048;

        public MsftDiscRecorder2 Recorder { get; set; }
        public string ClientName { get; set; }
        public bool ForceMediaToBeClosed { get; set; }
        public BurnVerificationLevel BurnVerificationLevel { get; set; }

        public event IMAPIEventHandlerDelegate<IDiscFormat2Data, IDiscFormat2DataEventArgs> Update;

        public IMAPI_MEDIA_PHYSICAL_TYPE CurrentPhysicalMediaType
        {
            get { return (IMAPI_MEDIA_PHYSICAL_TYPE)Recorder.Drive.GetNumber("Disc"); }
        }

        public bool MediaHeuristicallyBlank
        {
            get { return Recorder.Drive.GetNumber("Blank") == 1; }
        }

        /// <summary>
        /// A blank disc is blank, a written one appendable, and one written with
        /// ForceMediaToBeClosed (Closed=1 in the drive file) write-protected and unsupported.
        /// </summary>
        public Format2DataMediaState CurrentMediaStatus
        {
            get
            {
                if (CurrentPhysicalMediaType == IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_UNKNOWN)
                {
                    return Format2DataMediaState.Unknown;
                }
                if (MediaHeuristicallyBlank)
                {
                    return Format2DataMediaState.Blank;
                }
                return Recorder.Drive.GetNumber("Closed") == 1
                       ? Format2DataMediaState.WriteProtected | Format2DataMediaState.UnsupportedMedia
                       : Format2DataMediaState.Appendable;
            }
        }

        public int TotalSectorsOnMedia
        {
            get { return Recorder.Drive.GetNumber("Sectors"); }
        }

        public object[] SupportedWriteSpeeds
        {
            get { return Recorder.Drive.GetNumbers("Speeds").Cast<object>().ToArray(); }
        }

        public void SetWriteSpeed(int RequestedSectorsPerSecond, bool RotationTypeIsPureCAV)
        {
        }

        /// <summary>
        /// Writes the whole stream to a blank disc, raising Update about a hundred times.
        /// </summary>
        public void Write(IStream data)
        {
            StubDrive drive = Recorder.Drive;
            if (!MediaHeuristicallyBlank)
            {
                throw new COMException("The disc in the drive is not blank.", unchecked((int)0x80004005));
            }

            using (Stream source = new ComStreamReader(data))
            using (FileStream target = new FileStream(drive.ImagePath, FileMode.Create, FileAccess.Write))
            {
                var progress = new Progress { SectorCount = (int)((source.Length + SECTOR_SIZE - 1) / SECTOR_SIZE) };
                if (progress.SectorCount > TotalSectorsOnMedia)
                {
                    throw new COMException("The image is larger than the disc.", unchecked((int)0x80004005));
                }

                int sectorsPerStep = Math.Max(16, progress.SectorCount / 100);
                byte[] buffer = new byte[sectorsPerStep * SECTOR_SIZE];
                int read;
                while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
                {
                    target.Write(buffer, 0, read);
                    progress.LastWrittenLba += (read + SECTOR_SIZE - 1) / SECTOR_SIZE;
                    Update?.Invoke(this, progress);
                }
            }
            drive.Set("Blank", "0");
            drive.Set("Closed", ForceMediaToBeClosed ? "1" : "0");
        }

        private class Progress : IDiscFormat2DataEventArgs
        {
            public IMAPI_FORMAT2_DATA_WRITE_ACTION CurrentAction
            {
                get { return IMAPI_FORMAT2_DATA_WRITE_ACTION.IMAPI_FORMAT2_DATA_WRITE_ACTION_WRITING_DATA; }
            }
            public int StartLba { get { return 0; } }
            public int LastWrittenLba { get; set; } = -1;
            public int SectorCount { get; set; }
        }
    }
}
