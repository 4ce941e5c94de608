/*
 * Writes timestamped, thread-tagged log lines to a single file chosen through LogPath, indenting
 * each line with one tab per nesting level. Callers raise the level on entry to a routine and
 * lower it on exit, so nested calls appear indented beneath their callers. The level and the
 * indent string are static and shared by every thread, so changing them and writing a line take one
 * lock. Logging stays off until LogPath is set, and write failures are swallowed so logging never
 * throws into the caller.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;

namespace BurnLibrary.LogManager
{
    public static class LogWriter
    {
        /// <summary>
        /// An empty path means logging is off: WriteLog returns at once until a path is set.
        /// </summary>
        private static string _LogPath = "";
        private static int _LogLevel = 0;
        private static string LogSpace = "";
        private static readonly object _LogLock = new object();

        /// <summary>
        /// Get the log full-path-name.
        /// </summary>
        /// <returns></returns>
        public static string LogPath
        {
            get
            {
                return _LogPath;
            }
            set
            {
                // The value is trimmed before storing, so a path with surrounding spaces still
                // counts as set; a null value throws here because Trim is called on it.
                _LogPath = value.Trim();
            }
        }

        /// <summary>
        /// Increase the log level by one.
        /// </summary>
        public static void IncreaseLogLevel()
        {
            lock (_LogLock)
            {
                _LogLevel++;
                SetLogSpace(_LogLevel);
            }
        }

        /// <summary>
        /// Decrease the log level by one.
        /// </summary>
        public static void DecreaseLogLevel()
        {
            // Clamped at zero so an unmatched decrease cannot make the level negative, which would
            // make the new string call in SetLogSpace throw.
            lock (_LogLock)
            {
                if (_LogLevel <= 0)
                {
                    return;
                }
                _LogLevel--;
                SetLogSpace(_LogLevel);
            }
        }

        /// <summary>
        /// Set the LogSpace to one tab per log level.
        /// </summary>
        private static void SetLogSpace(int level)
        {
            // For example, level 2 gives two tab characters before every logged line.
            LogSpace = new string('\t', level);
        }

        /// <summary>
        /// Summarize the data and write log into file.
        /// </summary>
        /// <param name="log">The data required to write.</param>
        public static void WriteLog(string log)
        {
            if ((string.IsNullOrEmpty(_LogPath)))
            {
                return;
            }

            StreamWriter writer = null;
            try
            {
                string AssemblyVersion = "";
                // The version header is prepared only when the log file does not exist yet, so it
                // appears once, at the top of a new file.
                if (!File.Exists(_LogPath))
                {
                    AssemblyVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                }
                // Each line of a multi-line message gets its own timestamp, thread id and indent,
                // and the file is reopened in append mode for every line; the lock keeps a second
                // thread from opening the file while this one holds it.
                lock (_LogLock)
                {
                    foreach (string str in log.Split('\n'))
                    {
                        using (writer = new StreamWriter(_LogPath, true))
                        {
                            if (!string.IsNullOrEmpty(AssemblyVersion))
                            {
                                writer.WriteLine(string.Format("Assembly Version: {0}\r\n", AssemblyVersion));
                                // Cleared after the first write so later lines in this call do not
                                // repeat the header.
                                AssemblyVersion = "";
                            }
                            writer.WriteLine(string.Format("[{0}] [{1}] {2}{3}",
                                                           DateTime.Now,
                                                           Thread.CurrentThread.ManagedThreadId,
                                                           LogSpace,
                                                           str));
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any I/O failure is dropped here, so a broken log path never stops the operation
                // being logged.
                return;
            }
            finally
            {
                if (writer != null)
                {
                    writer.Close();
                    writer.Dispose();
                    writer = null;
                }
            }
        }

        /// <summary>
        /// Summarize the Exception object and write log into file.
        /// </summary>
        /// <param name="functionName">The name of the function has caused the exception.</param>
        /// <param name="ex">The exception object.</param>
        public static void WriteLog(string functionName, Exception ex)
        {
            // The exception is turned into its HRESULT and printed as eight hex digits, the same
            // number the other routines return as their error code.
            int errCode = Marshal.GetHRForException(ex);

            WriteLog(string.Format("{0} - Error: [0x{1:X8}] {2}",
                                   functionName,
                                   errCode,
                                   ex.Message));
        }
    }
}
