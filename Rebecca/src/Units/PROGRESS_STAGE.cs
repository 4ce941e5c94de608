/*
 * Enumerates the stages a progress report can name, valued 0 through 6 in declaration order.
 */
namespace Rebecca.Units
{
    using Microsoft.Win32.SafeHandles;

    public enum PROGRESS_STAGE
    {
        CREATE_ACTIVE_PARTITION,
        COPY_FILE,
        VERIFY_FILE,
        REMOVE_DRIVE_LETTER,
        WAITING_FOR_MEDIA,
        SPLIT_FILE,
        BURN_DISC
    }
}
