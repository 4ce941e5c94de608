/*
 * The enumerations shared by the library and its callers. DISC_TYPE, PROFILE_TYPE and BURN_ACTION
 * take the values of the IMAPI2 enumerations they are cast from (IMAPI_MEDIA_PHYSICAL_TYPE,
 * IMAPI_PROFILE_TYPE and IMAPI_FORMAT2_DATA_WRITE_ACTION); where two names are given for one
 * value, both parts of the program use the one they know.
 */
namespace BurnLibrary.Info
{
    public enum DISC_TYPE
    {
        NONE = 0x00,
        CDROM = 0x01,
        CDR = 0x02,
        CDRW = 0x03,
        DVDROM = 0x04,
        DVDRAM = 0x05,
        DVDPlusR = 0x06,
        DVD_PLUS_R = DVDPlusR,
        DVDPlusRW = 0x07,
        DVDPlusRDualLayer = 0x08,
        DVD_DL_PLUS_R = DVDPlusRDualLayer,
        DVDDashR = 0x09,
        DVD_MINUS_R = DVDDashR,
        DVDDashRW = 0x0A,
        DVDDashRDualLayer = 0x0B,
        DVD_DL_MINUS_R = DVDDashRDualLayer,
        Disk = 0x0C,
        DVDPlusRWDualLayer = 0x0D,
        HDDVDROM = 0x0E,
        HDDVDR = 0x0F,
        HDDVDRAM = 0x10,
        BDROM = 0x11,
        BDR = 0x12,
        BDRE = 0x13,
    }

    public enum PROFILE_TYPE
    {
        Invalid = 0x00,
        MO_Erasable = 0x03,
        MO_WriteOnce = 0x04,
        AS_MO = 0x05,
        CDROM = 0x08,
        CDR = 0x09,
        CDRW = 0x0A,
        DVDROM = 0x10,
        DVDDashR = 0x11,
        DVD_MINUS_R = DVDDashR,
        DVDRAM = 0x12,
        DVDDashRW = 0x13,
        DVD_MINUS_RW_RESTRICTED_OVERWRITE = DVDDashRW,
        DVDDashRWSequential = 0x14,
        DVD_MINUS_RW_SEQUENTIAL = DVDDashRWSequential,
        DVDDashRDualSequential = 0x15,
        DVD_MINUS_R_DL_SEQUENTIAL = DVDDashRDualSequential,
        DVDDashRDualLayerJump = 0x16,
        DVD_MINUS_R_DL_JUMP = DVDDashRDualLayerJump,
        DVDPlusRW = 0x1A,
        DVD_PLUS_RW = DVDPlusRW,
        DVDPlusR = 0x1B,
        DVD_PLUS_R = DVDPlusR,
        DDCDROM = 0x20,
        DDCDR = 0x21,
        DDCDRW = 0x22,
        DVDPlusRWDualLayer = 0x2A,
        DVD_PLUS_RW_DL = DVDPlusRWDualLayer,
        DVDPlusRDualLayer = 0x2B,
        DVD_PLUS_R_DL = DVDPlusRDualLayer,
        BDROM = 0x40,
        BDRSequential = 0x41,
        BD_R = BDRSequential,
        BDRRandomRecording = 0x42,
        BD_R_RANDOM = BDRRandomRecording,
        BDRE = 0x43,
        BD_RE = BDRE,
        HDDVDROM = 0x50,
        HDDVDR = 0x51,
        HDDVDRAM = 0x52,
        HDDVDRW = 0x53,
    }

    public enum BURN_ACTION
    {
        ValidatingMedia = 0,
        FormattingMedia = 1,
        FORMATTING = FormattingMedia,
        InitializingHardware = 2,
        CalibratingPower = 3,
        WritingData = 4,
        WRITING = WritingData,
        Finalization = 5,
        Completed = 6,
        Verifying = 7,
    }

    public enum BURN_MEDIA_TASK
    {
        ERASING,
        WRITING,
    }
}

namespace BurnLibrary
{
    /// <summary>
    /// Return codes of the library's calls; any other non-zero value is the HRESULT of the
    /// exception that stopped a call.
    /// </summary>
    public enum ERROR_STATUS
    {
        SUCCESS = 0,
        RECORDER_NOT_FOUND = unchecked((int)0x80040201),
        DISC_NOT_INSERTED = unchecked((int)0x80040202),
        DRIVE_LETTER_INVALID = unchecked((int)0x80040203),
    }
}
