/*
 * Burns a list of FilePairing entries to the disc in a drive. The call gets a data-writer for the
 * drive from RecorderManager, checks that a disc is in it, builds an ISO image of the entries with
 * IMAPI2's file-system image sized for that disc, and writes the image through DiscFormat2Data,
 * which reports progress to the caller's BackgroundWorker as a percentage with a BurnStatus. The
 * image stream belongs to DiscFormat2Data.WriteDisc once it is handed over; every other COM object
 * made here is released at the end, and the file streams are closed. Returns 0 on success or an
 * error code, and logs like the managers beside it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using BurnLibrary.Info;
using BurnLibrary.LogManager;
using BurnLibrary.Worker;
using Storage.Interop.IMAPIv2;

namespace BurnLibrary.Manager
{
    public static class BurnManager
    {
        /// <summary>
        /// The client name the drive shows while it is in use.
        /// </summary>
        private const string CLIENT_NAME = "BurnLibrary";

        /// <summary>
        /// Burn files and folders to the disc in a drive and close the disc.
        /// </summary>
        /// <param name="worker">Gets the progress; needs WorkerReportsProgress. It is disposed
        /// with the writer at the end, which owns it.</param>
        /// <param name="driveLetter">Drive of the recorder, e.g. "E", "E:" or "E:\"</param>
        /// <param name="files">Source on disk and target path on the disc ("\dir\file", a drive
        /// root in front is dropped); an entry whose source is a folder, or that has no source,
        /// makes a folder; an entry without target (its FilePairing failed) fails the whole
        /// call with the file-not-found HRESULT before anything is written.</param>
        /// <param name="volumeName">Label of the disc</param>
        /// <returns>0: Success
        /// others: Fail (DRIVE_LETTER_INVALID, RECORDER_NOT_FOUND, DISC_NOT_INSERTED or an HRESULT)</returns>
        public static int BurnDisc(BackgroundWorker worker, string driveLetter, List<FilePairing> files, string volumeName)
        {
            LogWriter.IncreaseLogLevel();

            const string FUNCTION_NAME = "BurnManager.BurnDisc";
            LogWriter.WriteLog(string.Format("***** {0} - Start *****",
                                             FUNCTION_NAME));
            LogWriter.WriteLog(string.Format("Recorder Drive: {0}",
                                             driveLetter));
            LogWriter.WriteLog(string.Format("Volume Name: {0}, Entries: {1}",
                                             volumeName,
                                             files.Count));

            MsftDiscFormat2Data burner = null;
            MsftFileSystemImage image = null;
            IFileSystemImageResult result = null;
            IStream imageStream = null;
            List<FileComStream> fileStreams = new List<FileComStream>();
            DiscFormat2Data writer = null;
            try
            {
                int ret = RecorderManager.GetBurnerObject(driveLetter, out burner);
                if (ret != (int)ERROR_STATUS.SUCCESS)
                {
                    return ret;
                }
                if (burner.CurrentPhysicalMediaType == IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_UNKNOWN)
                {
                    LogWriter.WriteLog("Error: No disc in the drive.");
                    return (int)ERROR_STATUS.DISC_NOT_INSERTED;
                }

                image = new MsftFileSystemImage();
                // Sizes the image and picks its file systems for the disc in the drive.
                image.ChooseImageDefaults(burner.Recorder);
                image.VolumeName = volumeName;
                AddEntries(image, files, fileStreams);

                result = image.CreateResultImage();
                imageStream = result.ImageStream;

                writer = new DiscFormat2Data(worker,
                                             burner.Recorder,
                                             CLIENT_NAME,
                                             true,
                                             -1,
                                             false,
                                             BurnVerificationLevel.None);
                // WriteDisc releases the stream on every path, so it is not released here again.
                IStream stream = imageStream;
                imageStream = null;
                ret = writer.WriteDisc(stream);
                if (ret != (int)ERROR_STATUS.SUCCESS)
                {
                    LogWriter.WriteLog(string.Format("Error: Fail to write the disc. [0x{0:X8}]",
                                                     ret));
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
                if (writer != null)
                {
                    writer.Dispose();
                    writer = null;
                }
                foreach (FileComStream fileStream in fileStreams)
                {
                    fileStream.Dispose();
                }
                RecorderManager.ReleaseComObject(imageStream);
                RecorderManager.ReleaseComObject(result);
                RecorderManager.ReleaseComObject(image);
                RecorderManager.ReleaseComObject(burner);
                LogWriter.WriteLog(string.Format("***** {0} - End *****",
                                                 FUNCTION_NAME));
                LogWriter.DecreaseLogLevel();
            }
        }

        /// <summary>
        /// Adds every entry to the image, making each folder once, parents first. A file's stream
        /// stays open in fileStreams until the image has been written.
        /// </summary>
        private static void AddEntries(MsftFileSystemImage image, List<FilePairing> files, List<FileComStream> fileStreams)
        {
            const string FUNCTION_NAME = "BurnManager.AddEntries";
            HashSet<string> folders = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (FilePairing file in files)
            {
                // A FilePairing whose constructor failed (e.g. its source is missing) has no
                // target: the whole list is refused, so nothing is written.
                if (string.IsNullOrEmpty(file.TargetPathName))
                {
                    throw new FileNotFoundException(string.Format("{0} - An entry without target. (Source: {1})",
                                                                  FUNCTION_NAME,
                                                                  file.SourcePathName));
                }

                string path = GetImagePath(file.TargetPathName);
                if (string.IsNullOrEmpty(file.SourcePathName) || Directory.Exists(file.SourcePathName))
                {
                    AddFolder(image, path, folders);
                    continue;
                }

                int separator = path.LastIndexOf('\\');
                AddFolder(image, separator < 0 ? "" : path.Substring(0, separator), folders);

                FileComStream fileStream = new FileComStream(file.SourcePathName);
                fileStreams.Add(fileStream);
                image.Root.AddFile(path, fileStream);
            }
        }

        /// <summary>
        /// Makes a folder and any missing parent; the root ("") is always there.
        /// </summary>
        private static void AddFolder(MsftFileSystemImage image, string path, HashSet<string> folders)
        {
            int end = 0;
            while (end < path.Length)
            {
                end = path.IndexOf('\\', end + 1);
                if (end < 0)
                {
                    end = path.Length;
                }
                string folder = path.Substring(0, end);
                if (folders.Add(folder))
                {
                    image.Root.AddDirectory(folder);
                }
            }
        }

        /// <summary>
        /// The path inside the image for a target: "E:\dir\a.txt" and "\dir\a.txt" both give
        /// "dir\a.txt".
        /// </summary>
        private static string GetImagePath(string targetPathName)
        {
            string path = targetPathName.Replace('/', '\\');
            if (path.Length >= 2 && path[1] == ':')
            {
                path = path.Substring(2);
            }
            return path.Trim('\\');
        }
    }
}
