/*
 * Holds a snapshot of the disc in the drive: media type, capacity in bytes, the blank and
 * finalized flags, and the write speeds the drive reports for it. Everything except the speed list
 * is fixed at construction, and the speed list accepts only unique positive values added through
 * AddSupportedWriteSpeed. Static helpers sort media into writable and rewritable groups, for both
 * the DISC_TYPE and PROFILE_TYPE enumerations, and give display names. GetFileSizeOnDisc rounds a
 * byte count up to whole 2048-byte sectors, which is also the factor used to turn a sector count
 * into capacity.
 */
using System;
using System.Collections.Generic;
using BurnLibrary.LogManager;

namespace BurnLibrary.Info
{
    public class DiscInfo
    {
        /// <summary>
        /// Kept in insertion order and free of duplicates and values of zero or below.
        /// </summary>
        private List<int> _SupportedWriteSpeedList = new List<int>();
        /// <summary>
        /// Bytes per sector; capacity and on-disc file sizes are computed in multiples of this.
        /// </summary>
        public const int SECTOR_SIZE = 2048;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="type"></param>
        /// <param name="capacity"></param>
        /// <param name="isEmpty"></param>
        /// <param name="isFinalized"></param>
        public DiscInfo(DISC_TYPE type, long capacity, bool isEmpty, bool isFinalized)
        {
            // The values are stored as given, without checks; capacity is in bytes.
            Type = type;
            Capacity = capacity;
            IsEmpty = isEmpty;
            IsFinalized = isFinalized;
        }

        /// <summary>
        /// Disc type
        /// </summary>
        public DISC_TYPE Type { get; private set; }

        /// <summary>
        /// Disc type name
        /// </summary>
        public string TypeName
        {
            get
            {
                // Derived from Type on every read, so it always matches the stored media type.
                return GetDiscTypeName(Type);
            }
        }

        /// <summary>
        /// Disc capacity
        /// </summary>
        public long Capacity { get; private set; }

        /// <summary>
        /// Is Empty
        /// </summary>
        public bool IsEmpty { get; private set; }

        /// <summary>
        /// Is finalized
        /// </summary>
        public bool IsFinalized { get; private set; }

        /// <summary>
        /// Is writable media
        /// </summary>
        public bool IsWritable
        {
            get
            {
                return DiscInfo.IsWritableMedia(Type);
            }
        }

        /// <summary>
        /// Is rewritable media
        /// </summary>
        public bool IsReWritable
        {
            get
            {
                return DiscInfo.IsReWritableMedia(Type);
            }
        }

        /// <summary>
        /// 設定這張光碟機有支援的寫入速度
        /// </summary>
        /// <param name="speed"></param>
        /// <returns></returns>
        public int AddSupportedWriteSpeed(int speed)
        {
            const string FUNCTION_NAME = "DiscInfo.AddSupportedWriteSpeed";
            try
            {
                // Bad or repeated speeds throw and are caught just below, so the caller gets an
                // HRESULT back and the list stays unchanged.
                if (speed <= 0)
                {
                    throw new NotSupportedException(string.Format("Write speed cannot be less or equal than 0.\r\n(Write speed: {0})",
                                                                  speed));
                }
                if (_SupportedWriteSpeedList.Contains(speed))
                {
                    throw new NotSupportedException(string.Format("Write speed has existed in the list.\r\n(Write speed: {0})",
                                                                  speed));
                }

                _SupportedWriteSpeedList.Add(speed);
                return (int)ERROR_STATUS.SUCCESS;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(FUNCTION_NAME, ex);
                return System.Runtime.InteropServices.Marshal.GetHRForException(ex);
            }
        }

        /// <summary>
        /// Hands out a copy, so changes made by the caller never reach the internal list.
        /// </summary>
        public void GetSupportedWriteSpeedList(out List<int> speedList)
        {
            speedList = new List<int>();
            speedList.AddRange(_SupportedWriteSpeedList);
        }

        /// <summary>
        /// Whether a drive can burn to a media
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static bool IsWritableMedia(PROFILE_TYPE type)
        {
            // The profile-based check also covers magneto-optical, DDCD, HD DVD-RW and the
            // sequential and layer-jump DVD-R variants, which DISC_TYPE has no values for.
            switch (type)
            {
                case PROFILE_TYPE.MO_Erasable:
                case PROFILE_TYPE.MO_WriteOnce:
                case PROFILE_TYPE.AS_MO:
                case PROFILE_TYPE.CDR:
                case PROFILE_TYPE.CDRW:
                case PROFILE_TYPE.DVDDashR:
                case PROFILE_TYPE.DVDDashRW:
                case PROFILE_TYPE.DVDDashRWSequential:
                case PROFILE_TYPE.DVDDashRDualSequential:
                case PROFILE_TYPE.DVDDashRDualLayerJump:
                case PROFILE_TYPE.DVDPlusRW:
                case PROFILE_TYPE.DVDPlusR:
                case PROFILE_TYPE.DDCDR:
                case PROFILE_TYPE.DDCDRW:
                case PROFILE_TYPE.DVDPlusRWDualLayer:
                case PROFILE_TYPE.DVDPlusRDualLayer:
                case PROFILE_TYPE.BDRSequential:
                case PROFILE_TYPE.BDRRandomRecording:
                case PROFILE_TYPE.BDRE:
                case PROFILE_TYPE.HDDVDR:
                case PROFILE_TYPE.HDDVDRW:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Whether a drive can burn to a media
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static bool IsWritableMedia(DISC_TYPE type)
        {
            // Read-only types such as CD-ROM, DVD-ROM, HD DVD-ROM and BD-ROM fall through to
            // false, as does any unlisted value.
            switch (type)
            {
                case DISC_TYPE.CDR:
                case DISC_TYPE.CDRW:
                case DISC_TYPE.DVDRAM:
                case DISC_TYPE.DVDPlusR:
                case DISC_TYPE.DVDPlusRW:
                case DISC_TYPE.DVDPlusRDualLayer:
                case DISC_TYPE.DVDDashR:
                case DISC_TYPE.DVDDashRW:
                case DISC_TYPE.DVDDashRDualLayer:
                case DISC_TYPE.DVDPlusRWDualLayer:
                case DISC_TYPE.HDDVDR:
                case DISC_TYPE.HDDVDRAM:
                case DISC_TYPE.BDR:
                case DISC_TYPE.BDRE:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Whether a media is a re-writable media
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static bool IsReWritableMedia(PROFILE_TYPE type)
        {
            // A subset of the writable profiles: only those that can be erased and written again.
            switch (type)
            {
                case PROFILE_TYPE.MO_Erasable:
                case PROFILE_TYPE.AS_MO:
                case PROFILE_TYPE.CDRW:
                case PROFILE_TYPE.DVDDashRW:
                case PROFILE_TYPE.DVDDashRWSequential:
                case PROFILE_TYPE.DVDPlusRW:
                case PROFILE_TYPE.DDCDRW:
                case PROFILE_TYPE.DVDPlusRWDualLayer:
                case PROFILE_TYPE.BDRE:
                case PROFILE_TYPE.HDDVDRW:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Whether a media is a re-writable media
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static bool IsReWritableMedia(DISC_TYPE type)
        {
            // DVD-RAM and HD DVD-RAM count as rewritable here, alongside the RW and RE types.
            switch (type)
            {
                case DISC_TYPE.CDRW:
                case DISC_TYPE.DVDRAM:
                case DISC_TYPE.DVDPlusRW:
                case DISC_TYPE.DVDDashRW:
                case DISC_TYPE.DVDPlusRWDualLayer:
                case DISC_TYPE.HDDVDRAM:
                case DISC_TYPE.BDRE:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Transform the MediaPhysicalType to a string-based disc-type-name.
        /// </summary>
        /// <param name="discType"></param>
        /// <returns></returns>
        public static string GetDiscTypeName(DISC_TYPE discType)
        {
            // Any value without a case, including valid enum members not listed, maps to "Unknown
            // Media Type".
            switch (discType)
            {
                case DISC_TYPE.CDROM:
                    return "CD-ROM";
                case DISC_TYPE.CDR:
                    return "CD-R";
                case DISC_TYPE.CDRW:
                    return "CD-RW";
                case DISC_TYPE.DVDROM:
                    return "DVD-ROM";
                case DISC_TYPE.DVDRAM:
                    return "DVD-RAM";
                case DISC_TYPE.DVDPlusR:
                    return "DVD+R";
                case DISC_TYPE.DVDPlusRW:
                    return "DVD+RW";
                case DISC_TYPE.DVDPlusRDualLayer:
                    return "DVD+R DL";
                case DISC_TYPE.DVDDashR:
                    return "DVD-R";
                case DISC_TYPE.DVDDashRW:
                    return "DVD-RW";
                case DISC_TYPE.DVDDashRDualLayer:
                    return "DVD-R DL";
                case DISC_TYPE.DVDPlusRWDualLayer:
                    return "DVD+RW DL";
                case DISC_TYPE.HDDVDROM:
                    return "HD DVD-ROM";
                case DISC_TYPE.HDDVDR:
                    return "HD DVD-R";
                case DISC_TYPE.HDDVDRAM:
                    return "HD DVD-RAM";
                case DISC_TYPE.BDROM:
                    return "BD-ROM";
                case DISC_TYPE.BDR:
                    return "BD-R";
                case DISC_TYPE.BDRE:
                    return "BD-RE";
                default:
                    return "Unknown Media Type";
            }
        }

        /// <summary>
        /// Rounds up to whole sectors: 1 byte gives 2048, 2048 gives 2048, 2049 gives 4096, and 0
        /// gives 0.
        /// </summary>
        public static long GetFileSizeOnDisc(long fileSize)
        {
            return (long)Math.Ceiling((double)fileSize / SECTOR_SIZE) * SECTOR_SIZE;
        }
    }
}
