/*
 * Writes timestamped lines to one log file per process, named from the time the class is first
 * used, under a fixed folder. The static constructor picks the path. LogMsg adds the level prefix,
 * opens the file in append mode and first flushes any error lines queued by earlier failed writes.
 * It then writes the message tagged with the calling class and method. One Mutex serializes the
 * constructor and every write, and an empty FilePathName turns all logging into a no-op.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace Rebecca
{
    using System.Collections.Generic;
    using System.Diagnostics.Eventing.Reader;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Threading;

    /// <summary>
    /// LogManager
    /// </summary>
    public partial class LogManager
    {
        public enum E_LEVEL
        {
            EXCEPTION,
            CRITICAL,
            NORMAL,
            DEBUG,
        }

        /// <summary>
        /// Owned per thread, so the constructor's nested call through LogException can acquire it
        /// again without blocking.
        /// </summary>
        private static Mutex mutex = new Mutex();

        private static string FilePathName = "";
        private static List<string> pendingLog = new List<string>();
        public static E_LEVEL LogLevel = E_LEVEL.NORMAL;

        static LogManager()
        {
            mutex.WaitOne();
            try
            {
                string LogPath = "C:\\system.sav\\Logs\\RM";
				 
                if (Directory.Exists(LogPath) == false)
                {
                    Directory.CreateDirectory(LogPath);
                    DirectoryInfo dir = new DirectoryInfo(LogPath);
                    // Hidden is only applied when the folder is created here; a folder that
                    // already exists keeps its attributes.
                    dir.Attributes = FileAttributes.Hidden;
                }
            
                int year = DateTime.Now.Year;
                int month = DateTime.Now.Month;
                int day = DateTime.Now.Day;
                int hour = DateTime.Now.Hour;
                int minute = DateTime.Now.Minute;
                int second = DateTime.Now.Second;
                // Every field is zero-padded, so hour 9, minute 5 and second 3 give "09-05-03" in
                // the name; two processes started within the same second share one file.
                string fileName = string.Format("{0:D4}-{1:D2}-{2:D2} {3:D2}-{4:D2}-{5:D2}.Log", year, month, day, hour, minute, second);
                FilePathName = string.Format("{0}\\{1}", LogPath, fileName);
            }
            catch (Exception ex)
            {
				// With an empty path, the LogException call below returns inside LogMsg without
				// writing, so this failure is not recorded anywhere.
				FilePathName = "";
				
                string functionName = string.Format("LogManager.LogManager");
                LogException(functionName, ex);
            }
            mutex.ReleaseMutex();
        }

        public static void NewLine()
        {
            LogMsg(E_LEVEL.NORMAL, "");
        }

        public static void LogException(string functionName, Exception Ex)
        {
            int hr = Marshal.GetHRForException(Ex);
            // The HRESULT is printed as eight hex digits of its two's-complement value, e.g.
            // -2147024894 becomes 0x80070002.
            string msg = string.Format("{0} - HRESULT:0x{1:X8}. {2}", functionName, hr, Ex.Message);
            LogMsg(E_LEVEL.EXCEPTION, msg);
        }

        public static void LogMsg(E_LEVEL logLevel, string msg)
        {
            mutex.WaitOne();

            //add log level in log
            switch (logLevel)
            {
                // EXCEPTION and CRITICAL get a text prefix; NORMAL and DEBUG are written
                // unchanged, and no level is filtered out here.
                case E_LEVEL.EXCEPTION:
                    msg = string.Format("[Exception] {0}", msg);
                    break;
                case E_LEVEL.CRITICAL:
                    msg = string.Format("[Critical] {0}", msg);
                    break;
                case E_LEVEL.NORMAL:
                    break;
                case E_LEVEL.DEBUG:
                    break;
            }
			
			if(FilePathName.Length == 0)
			{				
				mutex.ReleaseMutex();
				return;
			}

            try
            {
                using (StreamWriter logFile = File.AppendText(FilePathName))
                {
                    try
                    {
                        while (pendingLog.Count > 0)
                        {
                            // Queued lines are stamped with the time they are finally written, not
                            // the time the error happened.
                            string tmp = string.Format("[{0:G}] {1}", DateTime.Now, pendingLog[0]);
                            logFile.WriteLine(tmp);
                            pendingLog.RemoveAt(0);
                        }

                        StackTrace stackTrace = new StackTrace();        // get call stack
                        // Frame 1 is whatever called LogMsg, so a message sent through
                        // LogException or NewLine is tagged [LogManager][LogException] or
                        // [LogManager][NewLine] rather than with the original caller.
                        StackFrame stackFrame = stackTrace.GetFrame(1);  // get calling method name
                    
                        MethodBase method = stackFrame.GetMethod();
                        string className = method.ReflectedType.Name;

                        string value = string.Format("[{0:G}][{1}][{2}] {3}", DateTime.Now, className, method.Name, msg);
                        logFile.WriteLine(value);
                    }
                    catch (Exception ex)
                    {
                        string err = string.Format("[Exception] LogMsg - {0}", ex.Message);
                        // Queued instead of written, and flushed at the start of the next LogMsg
                        // call that can open the file.
                        pendingLog.Add(err);
                    }
                    finally
                    {
                        logFile.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // The log file could not be opened: the error is kept for the next line that can
                // be written.
                pendingLog.Add(string.Format("[Exception] LogMsg - {0}", ex.Message));
            }
            finally
            {
                mutex.ReleaseMutex();
            }
        }
    }
}
