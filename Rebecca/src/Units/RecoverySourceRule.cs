/*
 * Which files of a recovery source RecoveryPartitionManager.ScanRoot leaves out: folders and files
 * named by their path below RootPath, and files with given attributes. ScanRoot compares the
 * lower-cased rest of a full name after RootPath (e.g. "recovery\windowsre\winre.wim") with these
 * lists, so each path is kept in that form: lower case, the system's directory separator, no
 * separator at either end. A path is kept once, so that one Remove undoes any number of Adds.
 */
using System.Collections.Generic;
using System.IO;

namespace Rebecca.Units
{
    class RecoverySourceRule
    {
        public enum SOURCE_TYPE
        {
            IMAGE,
            FACTORY_UPDATE
        }

        /// <summary>
        /// Rule for the source of type whose files lie below rootPath (which ends with a separator).
        /// </summary>
        public RecoverySourceRule(SOURCE_TYPE type, string rootPath)
        {
            RootPath = rootPath;
            IgnoredDirPathNameList = new List<string>();
            IgnoredFilePathNameList = new List<string>();
            IgnoredFileAttributeList = new List<FileAttributes>();
            LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, string.Format("RecoverySourceRule {0}: RootPath = {1}", type, rootPath));
        }

        /// <summary>
        /// Folder the source's files lie below.
        /// </summary>
        public string RootPath { get; private set; }

        /// <summary>
        /// Left-out folders, relative to RootPath.
        /// </summary>
        public List<string> IgnoredDirPathNameList { get; private set; }

        /// <summary>
        /// Left-out files, relative to RootPath.
        /// </summary>
        public List<string> IgnoredFilePathNameList { get; private set; }

        /// <summary>
        /// Attributes (compared as a whole) of left-out files.
        /// </summary>
        public List<FileAttributes> IgnoredFileAttributeList { get; private set; }

        public void AddIgnoredDirPathName(string pathName)
        {
            AddOnce(IgnoredDirPathNameList, Normalize(pathName));
        }

        public void AddIgnoredFilePathName(string pathName)
        {
            AddOnce(IgnoredFilePathNameList, Normalize(pathName));
        }

        public void RemoveIgnoredFilePathName(string pathName)
        {
            IgnoredFilePathNameList.Remove(Normalize(pathName));
        }

        public void AddIgnoredFileAttribute(FileAttributes attribute)
        {
            AddOnce(IgnoredFileAttributeList, attribute);
        }

        /// <summary>
        /// The form ScanRoot compares: lower case, system separators, none at either end.
        /// </summary>
        private static string Normalize(string pathName)
        {
            string result = pathName.Replace('/', Path.DirectorySeparatorChar).Replace('\\', Path.DirectorySeparatorChar);
            return result.Trim(Path.DirectorySeparatorChar).ToLower();
        }

        private static void AddOnce<T>(List<T> list, T item)
        {
            if (!list.Contains(item))
            {
                list.Add(item);
            }
        }
    }
}
