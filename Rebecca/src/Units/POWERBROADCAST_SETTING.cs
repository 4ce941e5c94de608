/*
 * Mirrors the header of a Win32 power-setting broadcast so it can be read from unmanaged memory.
 */
namespace Rebecca.Units
{
    using Rebecca;
    using Rebecca.Managers;
    using System;
    using System.IO.Compression;
    using System.Management;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Controls;
    
    /// <summary>
    /// Pack=1 removes padding, so the 16-byte Guid and the 4-byte length make a 20-byte header.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack=1)]
    internal struct POWERBROADCAST_SETTING
    {
        public Guid PowerSetting;
        public uint DataLength;
    }
}
