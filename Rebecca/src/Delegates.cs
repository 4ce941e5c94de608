/*
 * Defines the callback shape for copy progress, whose returned CopyFileCallbackAction decides how
 * the copy proceeds.
 */
namespace Rebecca
{
    using Microsoft.Win32.SafeHandles;
    using Rebecca.Managers;
    using Rebecca.Units;
    using System.ComponentModel;
    using System.IO;
    using System.IO.Compression;
    using System.Management;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Sizes are long, so byte counts past the int range fit; transferred over total gives
    /// progress, for example 50 of 200 is 25%.
    /// </summary>
    public delegate CopyFileCallbackAction CopyFileCallback(BackgroundWorker worker, FileInfo source, FileInfo destination, object state, long totalFileSize, long totalBytesTransferred);
}
