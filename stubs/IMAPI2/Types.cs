/*
 * Stands in for the IMAPI2 enumerations, event delegates and progress-event interface that the
 * library uses. Values are those of IMAPI2; only the members in use are declared, and any other
 * value comes in by a cast from the number the stand-in drive file gives.
 */
using System;

namespace Storage.Interop.IMAPIv2
{
    /// <summary>
    /// Stands in for IMAPI_MEDIA_PHYSICAL_TYPE.
    /// </summary>
    public enum IMAPI_MEDIA_PHYSICAL_TYPE
    {
        IMAPI_MEDIA_TYPE_UNKNOWN = 0,
    }

    /// <summary>
    /// Stands in for IMAPI_FORMAT2_DATA_WRITE_ACTION.
    /// </summary>
    public enum IMAPI_FORMAT2_DATA_WRITE_ACTION
    {
        IMAPI_FORMAT2_DATA_WRITE_ACTION_WRITING_DATA = 4,
    }

    /// <summary>
    /// Stands in for IMAPI_FORMAT2_DATA_MEDIA_STATE.
    /// </summary>
    [Flags]
    public enum Format2DataMediaState
    {
        Unknown = 0,
        Blank = 0x2,
        Appendable = 0x4,
        WriteProtected = 0x2000,
        UnsupportedMedia = 0x8000,
    }

    /// <summary>
    /// Stands in for IMAPI_BURN_VERIFICATION_LEVEL.
    /// </summary>
    public enum BurnVerificationLevel
    {
        None = 0,
        Quick = 1,
        Full = 2,
    }

    /// <summary>
    /// Stands in for the data writer's Update event: sender and progress.
    /// </summary>
    public delegate void IMAPIEventHandlerDelegate<TSender, TArgs>(TSender sender, TArgs args);

    /// <summary>
    /// Stands in for the eraser's Update event: sender, elapsed and estimated total seconds.
    /// </summary>
    public delegate void IMAPIEventHandlerDelegate<TSender, TArg1, TArg2>(TSender sender, TArg1 arg1, TArg2 arg2);

    /// <summary>
    /// Stands in for IDiscFormat2DataEventArgs.
    /// </summary>
    public interface IDiscFormat2DataEventArgs
    {
        IMAPI_FORMAT2_DATA_WRITE_ACTION CurrentAction { get; }
        int StartLba { get; }
        int LastWrittenLba { get; }
        int SectorCount { get; }
    }
}
