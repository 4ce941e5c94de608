/*
 * Rating of a drive that Windows reports as fixed (Director.GetDriveNominationValueFromDriveLetter
 * returns it as an int): RequestMediaPage offers the drive as a USB flash drive only for the two
 * flash-drive values.
 */
namespace Rebecca.Units
{
    public enum MediaNomination
    {
        /// <summary>Not on USB, or its disk was not found.</summary>
        NOT_USB = 0,
        /// <summary>A USB disk that is no flash drive.</summary>
        USB_HARD_DISK,
        /// <summary>A USB flash drive that reports fixed (hard disk) media.</summary>
        USB_FLASH_DRIVE_OTHER,
        /// <summary>A USB flash drive that reports removable media, the usual case.</summary>
        USB_FLASH_DRIVE_CANON,
    }
}
