/*
 * Makes a per-run temporary folder under the system temp path, named from the executing assembly's
 * name and the current date and time to the minute. Any existing folder with that name is removed
 * first, so the caller always gets an empty folder. Removal works depth-first: files are cleared
 * of their attributes and deleted, then each subfolder is handled the same way, and then the
 * folder itself is removed. Every public routine returns 0 on success or the HRESULT of the
 * exception that stopped it, and logs its start, end and errors.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using BurnLibrary.LogManager;

namespace BurnLibrary
{
    public static class TempDir
    {
        /// <summary>
        /// Get temporary folder 
        /// </summary>
        /// <param name="tempDir">Temporary folder name</param>
        /// <returns>0: Success
        /// others: Fail</returns>
        public static int CreateTempDir(out string tempDir)
        {
            const string FUNCTION_NAME = "TempDir.CreateTempDir";
            LogWriter.WriteLog(string.Format("***** {0} - Start *****",
                                             FUNCTION_NAME));
            tempDir = "";
            try
            {
                // The year is padded to four digits and the month, day, hour and minute to two, so
                // every call within the same minute produces the same name.
                tempDir = string.Format("{0}{1}_{2:0000}{3:00}{4:00}_{5:00}{6:00}",
                                        Path.GetTempPath(),
                                        Assembly.GetExecutingAssembly().GetName().Name,
                                        DateTime.Now.Year,
                                        DateTime.Now.Month,
                                        DateTime.Now.Day,
                                        DateTime.Now.Hour,
                                        DateTime.Now.Minute);
                LogWriter.WriteLog(string.Format("Folder to create: {0}",
                                                 tempDir));

                // A folder left by an earlier call in the same minute is wiped here; if wiping
                // fails, no folder is created and that error code is returned.
                int ret = DeleteTempDir(tempDir);
                if (ret != (int)ERROR_STATUS.SUCCESS)
                {
                    LogWriter.WriteLog("Error: Fail to delete the temporary folder.");
                    return ret;
                }

                // The out value already holds the name before this call, so on a failure the
                // caller still sees which folder was attempted.
                Directory.CreateDirectory(tempDir);
                LogWriter.WriteLog("Success.");
                return (int)ERROR_STATUS.SUCCESS;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(FUNCTION_NAME, ex);
                // The HRESULT of the exception becomes the return code; it is nonzero, so callers
                // can test it against SUCCESS.
                return Marshal.GetHRForException(ex);
            }
            finally
            {
                LogWriter.WriteLog(string.Format("***** {0} - End *****",
                                                 FUNCTION_NAME));
            }
        }

        /// <summary>
        /// Delete temporary folder
        /// </summary>
        /// <param name="tempDir">Folder to delete</param>
        /// <returns>0: Success
        /// others: Fail</returns>
        public static int DeleteTempDir(string tempDir)
        {
            const string FUNCTION_NAME = "TempDir.DeleteTempDir";
            LogWriter.WriteLog(string.Format("***** {0} - Start *****",
                                             FUNCTION_NAME));

            LogWriter.WriteLog(string.Format("Folder to delete: {0}",
                                             tempDir));
            try
            {
                // A folder that does not exist counts as already deleted.
                if (!Directory.Exists(tempDir))
                {
                    LogWriter.WriteLog("Success.");
                    return (int)ERROR_STATUS.SUCCESS;
                }

                int ret = DeleteDirOrFile(tempDir);
                if (ret != (int)ERROR_STATUS.SUCCESS)
                {
                    LogWriter.WriteLog("Error: Fail to delete the temporary folder.");
                    return ret;
                }

                LogWriter.WriteLog("Success.");
                return (int)ERROR_STATUS.SUCCESS;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(FUNCTION_NAME, ex);
                return Marshal.GetHRForException(ex);
            }
            finally
            {
                LogWriter.WriteLog(string.Format("***** {0} - End *****",
                                                 FUNCTION_NAME));
            }
        }

        /// <summary>
        /// Deletes a file, or a folder with all of its contents, returning 0 or an HRESULT; a path
        /// that is neither a file nor a folder is treated as success.
        /// </summary>
        private static int DeleteDirOrFile(string path)
        {
            const string FUNCTION_NAME = "TempDir.DeleteDirOrFile";
            try
            {
                if (File.Exists(path))
                {
                    var file = new FileInfo(path);
                    // Attributes are reset to Normal first, because deleting a read-only file
                    // through FileInfo throws.
                    file.Attributes = FileAttributes.Normal;
                    file.Delete();
                    return (int)ERROR_STATUS.SUCCESS;
                }
                if (!Directory.Exists(path))
                {
                    return (int)ERROR_STATUS.SUCCESS;
                }

                var dir = new DirectoryInfo(path);
                FileInfo[] files = dir.GetFiles();
                foreach (FileInfo file in files)
                {
                    file.Attributes = FileAttributes.Normal;
                    file.Delete();
                }

                DirectoryInfo[] subDirectories = dir.GetDirectories();
                foreach (DirectoryInfo subDirectory in subDirectories)
                {
                    // The subfolder's own attributes are cleared before descending so that its
                    // final delete is not refused.
                    subDirectory.Attributes = FileAttributes.Normal;
                    int retnum = DeleteDirOrFile(subDirectory.FullName);
                    if (retnum != (int)ERROR_STATUS.SUCCESS)
                    {
                        LogWriter.WriteLog(string.Format("{0} - Error: Fail to delete the file/folder.",
                                                         FUNCTION_NAME));
                        LogWriter.WriteLog(string.Format("[Source] {0}",
                                                         subDirectory.FullName));
                        // The first failing subfolder stops the walk, leaving any remaining
                        // siblings and this folder in place.
                        return retnum;
                    }
                }
                // A non-recursive delete, which works only because the loops above have already
                // emptied the folder.
                dir.Delete();

                return (int)ERROR_STATUS.SUCCESS;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(FUNCTION_NAME, ex);
                return Marshal.GetHRForException(ex);
            }
        }
    }
}
