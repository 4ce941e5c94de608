/*
 * Names software categories.
 */
namespace Rebecca.Units
{
    using Microsoft.Win32.SafeHandles;
    using Rebecca.Managers;
    using System.Windows.Controls;

    public enum E_SOFTWARE_TYPE
    {
        APP,
        DRIVER,
        HPUPDATE,
        UNKNOWN,
        /// <summary>
        /// COUNT is 3, the same value as UNKNOWN, so the two compare equal.
        /// </summary>
        COUNT = 3
    }
}
