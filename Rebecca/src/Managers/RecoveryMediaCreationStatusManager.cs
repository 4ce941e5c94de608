/*
 * Keeps one recovery media creation status record in static memory, and saves it to or loads it
 * from a fixed list of three file paths using DataContractSerializer. SetStatus replaces the
 * record and GetStatus hands it out, but neither touches disk, so a change is lost unless
 * WriteStatusToMachine runs afterwards. WriteStatusToMachine writes the same record to every path
 * it may access and hides each file. ReadStatusFromMachine tries the paths in list order and keeps
 * the first record that deserializes.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Windows;
using System.IO;
using System.Security.Permissions;
using Rebecca.Units;
using System.IO.Packaging;

namespace Rebecca.Managers
{
    class RecoveryMediaCreationStatusManager
    {
        /// <summary>
        /// Set once in the static constructor, and its order is the order in which
        /// ReadStatusFromMachine tries the paths.
        /// </summary>
        static List<string> outputPathList;

        /// <summary>
        /// Null until SetStatus runs or a read succeeds, and reset to null by a failed read.
        /// </summary>
        static private RecoveryMediaCreationStatus _status;

        /* 初始化輸出/輸入檔路徑 */
        static RecoveryMediaCreationStatusManager()
        {
            outputPathList = new List<string>();
            _status = null;

            outputPathList.Add(String.Format(@"C:\Windows\System32\Rebecca.dat"));
            outputPathList.Add(String.Format(@"{0}RMCStatus.bin", AppDomain.CurrentDomain.BaseDirectory));
            outputPathList.Add(String.Format(@"{0}RMCStatus.bin", RecoveryPartitionManager.ToolRootPath));
        }




        /* 從磁碟中讀取狀態 */
        static public void ReadStatusFromMachine()
        {
            LogManager.NewLine();
            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, String.Format("--- start ---"));

            // Missing files and paths that fail the permission demand are skipped. If no file
            // exists at all, _status keeps whatever it held before. If every existing file fails
            // to deserialize, it ends as null.
            for (int ii = 0; ii < outputPathList.Count; ii++)
            {
                /* 取路徑 */
                String fullPath = outputPathList[ii];

                /* 抓檔案 */
                if (File.Exists(fullPath) == true)
                {
                    LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, String.Format("    Reading {0}", fullPath));

                    bool isError = false;

                    FileIOPermission permission = null;
                    try
                    {
                        permission = new FileIOPermission(FileIOPermissionAccess.AllAccess, fullPath);
                        permission.Demand();
                    }
                    catch
                    {
                        LogManager.LogMsg(LogManager.E_LEVEL.CRITICAL, String.Format("No read permission for file - {0}", fullPath));
                        continue;
                    }


                    FileStream stream = null;
                    DataContractSerializer formatter = null;
                    try
                    {
                        stream = new FileStream(fullPath, FileMode.Open, FileAccess.Read);
                        formatter = new DataContractSerializer(typeof(RecoveryMediaCreationStatus));
                        _status = (RecoveryMediaCreationStatus)formatter.ReadObject(stream);
                    }
                    catch (Exception ex)
                    {
                        isError = true;
                        _status = null;
                        LogManager.LogMsg(LogManager.E_LEVEL.EXCEPTION, ex.Message);
                    }
                    finally
                    {
                        if (stream != null)
                        {
                            stream.Close();
                        }
                    }

                    // Only a clean deserialization stops the search; after an error the next path
                    // in the list is tried.
                    if (isError == false)
                    {
                        break;
                    }
                }

            }
            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, String.Format("--- end ---"));

        }

        /* 將狀態寫進磁碟 */
        static public void WriteStatusToMachine()
        {
            // Nothing is written while no status has been set or read, so existing files are left
            // as they are.
            if (_status == null)
            {
                return;
            }

            // Each path is handled on its own: a failure at any step is logged and the loop goes
            // on, so some paths may end up updated and others not.
            for (int ii = 0; ii < outputPathList.Count; ii++)
            {
                /* 取路徑 */
                String fullPath = outputPathList[ii];

                FileIOPermission permission = null;
                try
                {
                    permission = new FileIOPermission(FileIOPermissionAccess.AllAccess, fullPath);
                    permission.Demand();
                }
                catch
                {
                    LogManager.LogMsg(LogManager.E_LEVEL.CRITICAL, String.Format("No write permission for file - {0}", fullPath));
                    continue;
                }

                /* 刪原檔 */
                try
                {
                    // The previous write left this file hidden, and on Windows creating over an
                    // existing hidden file with FileMode.Create is refused. Deleting it first lets
                    // the write below succeed.
                    if (System.IO.File.Exists(fullPath) == true)
                    {
                        System.IO.File.Delete(fullPath);
                    }
                }
                catch (Exception ex)
                {
                    string caption = String.Format("RecoveryMediaCreationStatusManager.WriteStatusToMachine");
                    LogManager.LogException(caption, ex);
                }

                /* 開檔寫入 */
                FileStream stream = null;
                DataContractSerializer formatter = null;
                try
                {
                    stream = new FileStream(fullPath, FileMode.Create, FileAccess.Write);
                    formatter = new DataContractSerializer(typeof(RecoveryMediaCreationStatus));
                    formatter.WriteObject(stream, _status);
                }
                catch (Exception ex)
                {
                    string caption = String.Format("RecoveryMediaCreationStatusManager.WriteStatusToMachine");
                    LogManager.LogException(caption, ex);
                }
                finally
                {
                    if (stream != null)
                    {
                        stream.Close();
                    }
                }

                FileInfo fileInfo = null;
                try
                {
                    fileInfo = new FileInfo(fullPath);
                    // Hidden is set on every pass because the file was just recreated without it.
                    // If the write failed and no file exists, this throws and is only logged.
                    fileInfo.Attributes |= FileAttributes.Hidden;
                }
                catch (Exception ex)
                {
                    string caption = String.Format("RecoveryMediaCreationStatusManager.WriteStatusToMachine");
                    LogManager.LogException(caption, ex);
                }
            }


        }

        static public void SetStatus(RecoveryMediaRequirement requirement, int lastCompletePiece)
        {
            if (_status != null)
            {
                _status = null;
            }

            // The new record takes type and count from the requirement and stamps the current
            // time. It lives only in memory until WriteStatusToMachine runs.
            _status = new RecoveryMediaCreationStatus(requirement.MediaType, requirement.MediaCount, lastCompletePiece);
        }

        static public RecoveryMediaCreationStatus GetStatus()
        {
            // May return null, and callers get the shared instance itself.
            return _status;
        }



    }
}
