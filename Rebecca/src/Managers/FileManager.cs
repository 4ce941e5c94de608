/*
 * Static helpers that measure directory sizes, create hidden folders and copy lists of files on a
 * BackgroundWorker with progress reporting. Worker_CopyFiles makes two passes over source/target
 * pairs: the first sums readable file sizes into a batch total, and the second recreates
 * directories and copies each file through Worker_ClassicCopyFile, passing that total and the
 * bytes already copied. Worker_ClassicCopyFile hands the copy to CopyFileWrapper together with
 * Callback, which reports a percentage to the worker. Worker_CopyFile is a separate stream-based
 * copy that keeps a running byte count through a ref parameter. Failures are logged through
 * LogManager and returned as false or 0 rather than thrown.
 */
using BurnLibrary.Info;
using System;
using System.Collections.Generic;
using System.IO;
using Rebecca.Units;

namespace Rebecca.Managers
{
    class FileManager
    {
        /// <summary>
        /// Returns the total byte length of files directly in root, plus those of every
        /// subdirectory when isRecursive is true; system and temporary directories and files count
        /// as 0 and are only logged. Example: files of 100 and 50 bytes, a system file of 30 bytes,
        /// and a subdirectory holding 20 bytes give 170 recursively and 150 otherwise.
        /// </summary>
        public static long GetDirectoryFileSize(String root, bool isRecursive)
        {
            try
            {
                DirectoryInfo directory = new DirectoryInfo(root);
                // A skipped directory drops everything below it as well, because the method
                // returns before listing its contents.
                if ((directory.Attributes & FileAttributes.System) == FileAttributes.System)
                {
                    LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format("GetDirectoryFileSize::Skip System Dir {0}", root));
                    return 0;
                }
                if ((directory.Attributes & FileAttributes.Temporary) == FileAttributes.Temporary)
                {
                    LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format("GetDirectoryFileSize::Skip Temporary Dir {0}", root));
                    return 0;
                }
                if (directory.Exists == true)
                {
                    long directoryfilesSize = 0;
                    FileInfo[] FileList = directory.GetFiles();
                    foreach (FileInfo file in FileList)
                    {
                        if ((file.Attributes & FileAttributes.System) == FileAttributes.System)
                        {
                            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format("GetDirectoryFileSize::Skip System File {0}", file.FullName));
                        }
                        else if ((file.Attributes & FileAttributes.Temporary) == FileAttributes.Temporary)
                        {
                            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format("GetDirectoryFileSize::Skip Temporary File {0}", file.FullName));
                        }
                        else
                        {
                            directoryfilesSize += file.Length;
                        }
                    }

                    // Each subdirectory goes through this same method, so the attribute rules
                    // apply at every level. An exception inside one subdirectory is caught by that
                    // call and only drops that subtree to 0.
                    if (isRecursive == true)
                    {
                        DirectoryInfo[] subDirectories = directory.GetDirectories();
                        foreach (DirectoryInfo subDirectory in subDirectories)
                            directoryfilesSize += GetDirectoryFileSize(subDirectory.FullName, isRecursive);
                    }

                    LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format("GetDirectoryFileSize::Return {0}", directoryfilesSize));
                    return directoryfilesSize;
                }
                else
                {
                    LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format("GetDirectoryFileSize::{0} not exists", root));
                }

                LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format("GetDirectoryFileSize::Return 0"));
                return 0;
            }
            catch (Exception ex)
            {
                // Any failure at this level discards the partial sum for this directory and yields
                // 0.
                String methodName = string.Format("FileManager.GetDirectoryFileSize");
                LogManager.LogException(methodName, ex);
                LogManager.LogMsg(LogManager.E_LEVEL.EXCEPTION, string.Format("GetDirectoryFileSize::Return 0"));
                return 0;
            }
        }

        /// <summary>
        /// Creates the folder, marks it hidden and returns true. It returns false without touching
        /// attributes when the folder already exists, and returns false after logging when creation
        /// or the attribute change fails.
        /// </summary>
        public static bool CreateHiddenFolder(String path)
        {
            try
            {
                DirectoryInfo folder = new DirectoryInfo(path);
                if (folder.Exists == true)
                {
                    return false;
                }
                else
                {
                    folder.Create();
                    // The |= keeps the attributes the new folder already has, including Directory,
                    // and adds Hidden.
                    folder.Attributes |= FileAttributes.Hidden;
                    return true;
                }
            }
            catch (Exception ex)
            {
                String methodName = string.Format("FileManager.CreateHiddenFolder");
                LogManager.LogException(methodName, ex);
                return false;
            }
        }

        /// <summary>
        /// Copies each FilePairing from SourcePathName to TargetPathName and reports progress
        /// against the combined size of all regular files in the list. It returns false as soon as
        /// one copy fails or a step throws, leaving files already copied in place. Entries without
        /// read permission, or missing on disk, are logged and skipped without failing the batch.
        /// </summary>
        public static bool Worker_CopyFiles(System.ComponentModel.BackgroundWorker worker, List<FilePairing> EntryList)
        {
            LogManager.NewLine();
            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, "--- start ---");
            // AccumulatedSize counts bytes of files already copied and TotalFileSize holds the
            // batch total; both are handed to each copy so progress is measured against the whole
            // batch rather than one file.
            long AccumulatedSize = 0;
            long TotalFileSize = 0;

            // The first pass only measures: directories add nothing, and an exception on one entry
            // is logged and only leaves that entry out of the total.
            for (int i = 0; i < EntryList.Count; i++)
            {
                try
                {
                    FilePairing entry = EntryList[i];
                    System.Security.Permissions.FileIOPermission sourcePerm = new System.Security.Permissions.FileIOPermission(System.Security.Permissions.FileIOPermissionAccess.Read, entry.SourcePathName);
                    try
                    {
                        sourcePerm.Demand();
                    }
                    catch
                    {
                        LogManager.LogMsg(LogManager.E_LEVEL.CRITICAL, string.Format("No read permission for file - {0}", entry.SourcePathName));
                        continue;
                    }

                    FileInfo fileInfo = new FileInfo(entry.SourcePathName);
                    if ((fileInfo.Attributes & FileAttributes.Directory) == FileAttributes.Directory)
                    {
                        continue;
                    }
                    TotalFileSize += fileInfo.Length;
                }
                catch (Exception ex)
                {
                    LogManager.LogException("FileManager.Worker_CopyFiles", ex);
                }
            }

            for (int i = 0; i < EntryList.Count; i++)
            {
                try
                {
                    FilePairing entry = EntryList[i];

                    // Check Read Permission
                    System.Security.Permissions.FileIOPermission sourcePerm = new System.Security.Permissions.FileIOPermission(System.Security.Permissions.FileIOPermissionAccess.Read, entry.SourcePathName);
                    try
                    {
                        sourcePerm.Demand();
                    }
                    catch
                    {
                        LogManager.LogMsg(LogManager.E_LEVEL.CRITICAL, string.Format("No read permission for file - {0}", entry.SourcePathName));
                        continue;
                    }

					
                    FileInfo fileInfo = new FileInfo(entry.SourcePathName);
                    DirectoryInfo folder= new DirectoryInfo(entry.SourcePathName);

                    // The entry is accepted if its path names either an existing file or an
                    // existing directory.
                    if (!fileInfo.Exists && !folder.Exists)
                    {
                        LogManager.LogMsg(LogManager.E_LEVEL.EXCEPTION, string.Format("File \"{0}\" is not existing.", entry.SourcePathName));
                        continue;
                    }

                    // Directory entries are recreated at the target with their source attributes
                    // plus Hidden and ReadOnly. Nothing inside them is copied here, so their
                    // contents need their own entries in the list.
                    if ((fileInfo.Attributes & FileAttributes.Directory) == FileAttributes.Directory)
                    {
                        DirectoryInfo di = new DirectoryInfo(entry.TargetPathName);
                        di.Create();
                        di.Attributes = fileInfo.Attributes | FileAttributes.Hidden | FileAttributes.ReadOnly;
                    }
                    else
                    {
                        // A missing parent folder of the target file is created and its attributes
                        // are set to exactly ReadOnly and Hidden.
                        DirectoryInfo parentFolder = new DirectoryInfo(Path.GetDirectoryName(entry.TargetPathName));
                        if (!parentFolder.Exists)
                        {
                            parentFolder.Create();
                            parentFolder.Attributes = FileAttributes.ReadOnly | FileAttributes.Hidden;
                        }

                        if ((FileManager.Worker_ClassicCopyFile(worker, entry.SourcePathName, entry.TargetPathName, TotalFileSize, AccumulatedSize)) == false)
                        {
                            return false;
                        }
                       
                        // The size is added only after a successful copy, so the next file starts
                        // from the bytes finished so far; after files of 300 and 200 bytes, the
                        // third starts at 500.
                        AccumulatedSize += fileInfo.Length;
                    }
                }
                catch(System.Exception ex)
                {
					LogManager.LogException("FileManager.Worker_CopyFiles", ex);
					return false;
				}
            }
            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, "--- end ---");
            return true;
        }


        /// <summary>
        /// Demands read access to source and full access to dest, logging and returning false on a
        /// failed demand before anything is opened. It then copies through
        /// CopyFileWrapper.CopyFile, forwarding totalSize and transferredFileSize unchanged
        /// together with Callback.
        /// </summary>
        public static bool Worker_ClassicCopyFile(System.ComponentModel.BackgroundWorker worker, string source, string dest, long totalSize, long transferredFileSize)
        {
            // Check read permission
            System.Security.Permissions.FileIOPermission sourcePerm = new System.Security.Permissions.FileIOPermission(System.Security.Permissions.FileIOPermissionAccess.Read, source);
            try
            {
                sourcePerm.Demand();
            }
            catch
            {
                LogManager.LogMsg(LogManager.E_LEVEL.CRITICAL, string.Format("No read permission for file - {0}", source));
                return false;
            }

            // Check write permission
            System.Security.Permissions.FileIOPermission destPerm = new System.Security.Permissions.FileIOPermission(System.Security.Permissions.FileIOPermissionAccess.AllAccess, dest);
            try
            {
                destPerm.Demand();
            }
            catch
            {
                LogManager.LogMsg(LogManager.E_LEVEL.CRITICAL, string.Format("No write permission for file - {0}", dest));
                return false;
            }


            FileInfo sourceFile = new FileInfo(source);
            FileInfo destFile = new FileInfo(dest);

            bool success = CopyFileWrapper.CopyFile(worker, sourceFile, destFile, CopyFileOptions.None, Callback, null, totalSize, transferredFileSize);

            if (success)
            {
                // On success the copy's attributes are replaced by exactly ReadOnly and Hidden.
                destFile.Attributes = FileAttributes.ReadOnly | FileAttributes.Hidden;
            }

            return success;
        }

        /// <summary>
        /// Progress callback given to CopyFileWrapper. It turns totalBytesTransferred out of
        /// totalFileSize into a whole percentage rounded up and reports it as the COPY_FILE stage:
        /// 150 of 1,000 bytes gives 15, and 1 of 1,000 gives 1 because of the ceiling. It always
        /// returns Continue, so it never stops a copy.
        /// </summary>
        private static CopyFileCallbackAction Callback(System.ComponentModel.BackgroundWorker worker, FileInfo sourceInfo, FileInfo destInfo, object state, long totalFileSize, long totalBytesTransferred)
        {
            double progressFile = Math.Ceiling((double)totalBytesTransferred * 100 / (double)totalFileSize);

            ProgressInfo progressInfo = new ProgressInfo(PROGRESS_STAGE.COPY_FILE);
            progressInfo.Percentage = progressFile;
            worker.ReportProgress((int)progressFile, progressInfo);

            return CopyFileCallbackAction.Continue;
        }

        /// <summary>
        /// Copies source to dest in 100 KB blocks through a BinaryReader and BinaryWriter,
        /// reporting progress against TotalSize. AccumulatedSize is passed by reference and grows
        /// by every byte copied, so callers can chain files under one running total. It returns
        /// false before copying if either path is blank, both strings are equal, source is missing
        /// or dest already exists, and returns false after logging on a failed demand or any
        /// exception.
        /// </summary>
        public static bool Worker_CopyFile(System.ComponentModel.BackgroundWorker worker, string source, string dest, long TotalSize, ref long AccumulatedSize)
        {
            LogManager.NewLine();
            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format("--- start ---"));
            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format("    [IN] Source = {0}", source));
            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format("    [IN]   Dest = {0}", dest));

            {
                if (source.Trim() == "")
                {
                    return false;
                }
                if (dest.Trim() == "")
                {
                    return false;
                }
                if (source == dest)
                {
                    return false;
                }
                if (false == File.Exists(source))
                {
                    return false;
                }
                if (true == File.Exists(dest))
                {
                    return false;
                }
            }

            BinaryReader binReader = null;
            BinaryWriter binWriter = null;
            try
            {
                // Check read permission
                System.Security.Permissions.FileIOPermission sourcePerm = new System.Security.Permissions.FileIOPermission(System.Security.Permissions.FileIOPermissionAccess.Read, source);
                try
                {
                    sourcePerm.Demand();
                }
                catch
                {
                    LogManager.LogMsg(LogManager.E_LEVEL.CRITICAL, string.Format("No read permission for file - {0}", source));
                    return false;
                }
                // Check write permission
                System.Security.Permissions.FileIOPermission destPerm = new System.Security.Permissions.FileIOPermission(System.Security.Permissions.FileIOPermissionAccess.AllAccess, dest);
                try
                {
                    destPerm.Demand();
                }
                catch
                {
                    LogManager.LogMsg(LogManager.E_LEVEL.CRITICAL, string.Format("No write permission for file - {0}", dest));
                    return false;
                }

                // The checks above ensure dest does not exist yet, so OpenOrCreate makes a new
                // empty file and the writer starts at position 0.
                binReader = new BinaryReader(File.Open(source, FileMode.Open, FileAccess.Read));
                binWriter = new BinaryWriter(File.Open(dest, FileMode.OpenOrCreate, FileAccess.Write));
                if ((null == binReader) || (null == binWriter))
                {
                    if (null == binReader) { LogManager.LogMsg(LogManager.E_LEVEL.CRITICAL, "binReader = NULL"); }
                    if (null == binWriter) { LogManager.LogMsg(LogManager.E_LEVEL.CRITICAL, "binWriter = NULL"); }
                    return false;
                }
                if (null == binReader.BaseStream)
                {
                    LogManager.LogMsg(LogManager.E_LEVEL.CRITICAL, "binWriter.BaseStream = NULL");
                    return false;
                }
                int BLOCK_SIZE = 102400;            // 100k

                binReader.BaseStream.Position = 0;
                while (binReader.BaseStream.Position < binReader.BaseStream.Length)
                {
                    // The writer's position equals the bytes copied so far, so this gives what is
                    // left of the source; a 250,000-byte file is read as 102,400, then 102,400,
                    // then 45,200.
                    long remainFileSize = binReader.BaseStream.Length - binWriter.BaseStream.Position;
                    long ReadSize = 0;
                    byte[] bytes = null;
                    if (remainFileSize < BLOCK_SIZE)
                    {
                        bytes = binReader.ReadBytes((int)remainFileSize);
                        ReadSize = remainFileSize;
                    }
                    else
                    {
                        bytes = binReader.ReadBytes(BLOCK_SIZE);
                        ReadSize = BLOCK_SIZE;
                    }
                    binWriter.Write(bytes);

                    // Progress is sent only when a worker exists and allows it, because
                    // BackgroundWorker.ReportProgress throws when WorkerReportsProgress is false.
                    if((worker != null) && worker.WorkerReportsProgress)
                    {
                        double progressFile = Math.Ceiling((double) (AccumulatedSize + ReadSize) * 100 / (double) TotalSize);
                        // A report is sent only when the rounded-up percentage changes across this
                        // block: with TotalSize 1,000,000, moving from 0 to 102,400 bytes takes it
                        // from 0 to 11 and reports 11.
                        if ((int)Math.Ceiling((double)AccumulatedSize * 100 / (double)TotalSize) != (int)Math.Ceiling((double)(AccumulatedSize + ReadSize) * 100 / (double)TotalSize))
                        {
                            ProgressInfo progressInfo = new ProgressInfo(PROGRESS_STAGE.COPY_FILE);
                            progressInfo.Percentage = progressFile;
                            worker.ReportProgress((int)progressFile, progressInfo);
                        }
                    }
                    AccumulatedSize = AccumulatedSize + ReadSize;
                }


                // The streams are closed before the attributes are copied, so the written data is
                // flushed to dest first.
                if (null != binWriter)
                {
                    binWriter.Close();
                }
                if (null != binReader)
                {
                    binReader.Close();
                }

                FileInfo fileInfo = new FileInfo(source); // old file info
                FileInfo file = new FileInfo(dest);
                if (file.Exists == true)
                {
                    // The copy takes the source file's attributes, so a read-only source gives a
                    // read-only copy.
                    file.Attributes = fileInfo.Attributes;
                }
                else
                {
                    LogManager.LogMsg(LogManager.E_LEVEL.CRITICAL, string.Format("File \"{0}\" is not existing", dest));
                }

            }
            catch (Exception ex)
            {
                String methodName = string.Format("FileManager.Worker_CopyFile");
                LogManager.LogException(methodName, ex);
                return false;
            }
            finally
            {
                if (null != binWriter)
                {
                    binWriter.Close();
                }
                if (null != binReader)
                {
                    binReader.Close();
                }
            }
            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format("--- end ---"));
            return true;
        }
    }
}
