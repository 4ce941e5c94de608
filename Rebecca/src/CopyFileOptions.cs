/*
 * Declares the action a copy callback can return, plus option flags for a copy that can be
 * combined with bitwise OR.
 */
namespace Rebecca
{
    using Microsoft.Win32.SafeHandles;
    using Rebecca.Managers;
    using Rebecca.Units;
    using System;
    using System.IO.Compression;
    using System.Management;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Controls;

    public enum CopyFileCallbackAction
    {
        Continue,
        Cancel,
        Stop,
        Quiet
    }

    [Flags]
    public enum CopyFileOptions
    {
        None = 0,
        FailIfDestinationExists = 1,
        Restartable = 2,
        AllowDecryptedDestination = 8,
        /// <summary>
        /// All is 1 | 2 | 8 = 11, so it sets every named flag, and bit 4 belongs to none of them.
        /// </summary>
        All = 11
    }
}
