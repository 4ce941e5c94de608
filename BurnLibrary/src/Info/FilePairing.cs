/*
 * Pairs a source path on disk with a target path inside the disc image, together with the
 * attributes to record for the entry and an optional length that defaults to -1. One constructor
 * takes attributes from the caller, one reads them from the source, and one builds an entry with
 * no source at all. All of them remove ReadOnly and Archive from the attributes, and remove Hidden
 * either always or only for entries at the image root. Validation errors are logged rather than
 * thrown, so a failed constructor leaves the properties at their defaults.
 */
using System.IO;
using BurnLibrary.LogManager;
using System;

namespace BurnLibrary.Info
{
    public class FilePairing
    {
        /// <summary>
        /// Uses the caller's attributes instead of the source's, and always removes Hidden,
        /// wherever the target lies.
        /// </summary>
        public FilePairing(string source, string target, FileAttributes attribute, long length = -1)
        {
            const string FUNCTION_NAME = "FilePairing.FilePairing";
            
            try
            {
                if (string.IsNullOrEmpty(source))
                {
                    throw new NotSupportedException("Source file cannot be NULL or empty.");
                }
                if (string.IsNullOrEmpty(target))
                {
                    throw new NotSupportedException("Target file cannot be NULL or empty.");
                }

                var info = new FileInfo(source);
                // The source must exist as a folder or as a file.
                if (!Directory.Exists(source) && !File.Exists(source))
                {
                    throw new NotSupportedException(string.Format("File doesn't exist.\r\n(File: {0})",
                                                                  source));
                }

                SourcePathName = source;
                TargetPathName = target;

                FileAttributes dropAttribute = FileAttributes.ReadOnly | FileAttributes.Archive;
                dropAttribute |= FileAttributes.Hidden;
                Attribute = DropFileAttribute(attribute, dropAttribute);  //儲存在ISO裡面的Attribute，去除原本有、但是容易導致異常的Attribute

                Length = length;
            }
            catch (Exception ex)
            {
                // On failure the paths stay null and Length stays 0, not -1, because the
                // assignments above were never reached.
                LogWriter.WriteLog(FUNCTION_NAME, ex);       
            }
        }

        public FilePairing(string source, string target, long length = -1)
        {
            const string FUNCTION_NAME = "FilePairing.FilePairing";

            try
            {
                if (string.IsNullOrEmpty(source))
                {
                    throw new NotSupportedException("Source file cannot be NULL or empty.");
                }
                if (string.IsNullOrEmpty(target))
                {
                    throw new NotSupportedException("Target file cannot be NULL or empty.");
                }

                var info = new FileInfo(source);
                if (!Directory.Exists(source) && !File.Exists(source))
                {
                    throw new NotSupportedException(string.Format("File doesn't exist.\r\n(File: {0})",
                                                                  source));
                }

                SourcePathName = source;
                TargetPathName = target;

                FileAttributes dropAttribute = FileAttributes.ReadOnly | FileAttributes.Archive;
                // Hidden is removed only for entries directly under the image root: for
                // "\\setup.exe" the directory name is "\\", while for "\\sub\\a.txt" it is
                // "\\sub", so Hidden is kept there.
                if (Path.GetDirectoryName(TargetPathName) == "\\")
                {
                    dropAttribute |= FileAttributes.Hidden;
                }
                // Attributes are taken from the source file or folder on disk, not from the
                // caller.
                Attribute = DropFileAttribute(info.Attributes, dropAttribute);  //儲存在ISO裡面的Attribute，去除原本有、但是容易導致異常的Attribute

                Length = length;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(FUNCTION_NAME, ex);
            }
        }

        public FilePairing(string target, FileAttributes attribute, long length = -1)
        {
            const string FUNCTION_NAME = "FilePairing.FilePairing";

            try
            {
                if (string.IsNullOrEmpty(target))
                {
                    throw new NotSupportedException("Target file cannot be NULL or empty.");
                }

                // Set to an empty string rather than left null, which tells this kind of entry
                // apart from a constructor that failed.
                SourcePathName = "";
                TargetPathName = target;

                FileAttributes dropAttribute = FileAttributes.ReadOnly | FileAttributes.Archive;
                if (Path.GetDirectoryName(TargetPathName) == "\\")
                {
                    dropAttribute |= FileAttributes.Hidden;
                }
                Attribute = DropFileAttribute(attribute, dropAttribute);  //儲存在ISO裡面的Attribute，去除原本有、但是容易導致異常的Attribute

                Length = length;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(FUNCTION_NAME, ex);
            }
        }

        /// <summary>
        /// Source file
        /// </summary>
        public string SourcePathName { get; private set; }

        /// <summary>
        /// Target path in Image file
        /// </summary>
        public string TargetPathName { get; private set; }

        /// <summary>
        /// File attribute
        /// </summary>
        public FileAttributes Attribute { get; private set; }

        /// <summary>
        /// File length
        /// </summary>
        public long Length { get; private set; }

        /// <summary>
        /// 除了read only、archive之外，若有其他有的file attribute，DVD Burner就不發放正確的folder/file相關資訊給ISO image
        /// 如此會導致有些installation package被判定為無法安裝
        /// </summary>
        /// <param name="fileAttribute"></param>
        public static FileAttributes DropFileAttribute(FileAttributes fileAttribute, FileAttributes dropAttribute)
        {
            // Clears every bit in dropAttribute: for example, ReadOnly|Hidden|System with
            // ReadOnly, Archive and Hidden dropped leaves System.
            FileAttributes newAttribute = fileAttribute & (~dropAttribute);
            // An empty result becomes Normal, so a file that had only ReadOnly and Archive is
            // recorded as Normal instead of having no attributes.
            if (newAttribute == 0)
            {
                return FileAttributes.Normal;
            }

            return newAttribute;
        }
    }   
}
