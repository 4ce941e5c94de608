/*
 * Copies one file in blocks of managed file I/O, in the manner of the system's CopyFileEx: after
 * each block the callback gets the byte counts (of the whole copy job: totalSize, and
 * transferredSize plus the bytes of this file copied so far) and answers with a
 * CopyFileCallbackAction. Continue goes on; Quiet goes on without calling the callback again;
 * Cancel ends the copy and deletes the destination; Stop ends the copy and leaves the partial
 * destination. Of the CopyFileOptions, FailIfDestinationExists fails the copy when the destination
 * is there; Restartable and AllowDecryptedDestination change nothing here, as each copy starts at
 * the first byte and writes a plain file.
 */
using System;
using System.ComponentModel;
using System.IO;

namespace Rebecca
{
    static class CopyFileWrapper
    {
        /// <summary>
        /// Bytes copied between two calls of the callback (1 MB).
        /// </summary>
        private const int BLOCK_SIZE = 1024 * 1024;

        /// <summary>
        /// Copies source to destination (whose folder must exist).
        /// </summary>
        /// <param name="worker">Passed on to the callback</param>
        /// <param name="callback">Called after each block; null copies without calls</param>
        /// <param name="state">Passed on to the callback</param>
        /// <param name="totalSize">Bytes of the whole copy job, passed on to the callback</param>
        /// <param name="transferredSize">Bytes of the job copied before this file</param>
        /// <returns>true when the whole file was copied</returns>
        public static bool CopyFile(BackgroundWorker worker, FileInfo source, FileInfo destination, CopyFileOptions options, CopyFileCallback callback, object state, long totalSize, long transferredSize)
        {
            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, "--- start ---");
            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format("    [IN] source = {0}", source.FullName));
            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format("    [IN] destination = {0}", destination.FullName));
            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format("    [IN] options = {0}", options));

            CopyFileCallbackAction action = CopyFileCallbackAction.Continue;
            try
            {
                if (((options & CopyFileOptions.FailIfDestinationExists) == CopyFileOptions.FailIfDestinationExists) && File.Exists(destination.FullName))
                {
                    LogManager.LogMsg(LogManager.E_LEVEL.CRITICAL, string.Format("File \"{0}\" exists already", destination.FullName));
                    return false;
                }

                using (FileStream input = new FileStream(source.FullName, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (FileStream output = new FileStream(destination.FullName, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    byte[] buffer = new byte[BLOCK_SIZE];
                    long copiedSize = 0;
                    bool quiet = (callback == null);
                    int readSize;
                    while ((readSize = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        output.Write(buffer, 0, readSize);
                        copiedSize += readSize;

                        if (!quiet)
                        {
                            action = callback(worker, source, destination, state, totalSize, transferredSize + copiedSize);
                            if (action == CopyFileCallbackAction.Quiet)
                            {
                                quiet = true;
                            }
                            else if ((action == CopyFileCallbackAction.Cancel) || (action == CopyFileCallbackAction.Stop))
                            {
                                break;
                            }
                        }
                    }
                }

                if (action == CopyFileCallbackAction.Cancel)
                {
                    File.Delete(destination.FullName);
                }
                if ((action == CopyFileCallbackAction.Cancel) || (action == CopyFileCallbackAction.Stop))
                {
                    LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, string.Format("Copy ended by the callback: {0}", action));
                    return false;
                }
            }
            catch (Exception ex)
            {
                LogManager.LogException("CopyFileWrapper.CopyFile", ex);
                return false;
            }

            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, "--- end ---");
            return true;
        }
    }
}
