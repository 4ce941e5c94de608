/*
 * Works out how many recovery media of a given type are needed, and whether the last disc would be
 * left with only factory-update data. For optical media, MediaCount reads a saved plan file if one
 * exists. Otherwise it gathers the first-disc files and the split image parts, packs the parts
 * largest first onto discs of the capacity ConfigManager reports, and writes each disc's contents
 * and the final count as INI sections to the file named by DatName. A USB flash drive counts as
 * one medium and gets no plan file. OnlyFactoryUpdateInLastPiece works only from total sizes and
 * does not touch the plan file.
 */
using BurnLibrary.Info;
using Rebecca.Managers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Rebecca.Units
{
    public class RecoveryMediaRequirement
    {
        /// <summary>
        /// NO_RECORDER and UNKNOWN get no count from MediaCount and make
        /// OnlyFactoryUpdateInLastPiece throw.
        /// </summary>
        public enum MEDIA_TYPE { CD, DVD, DVD_DL, BD, USB_FLASH_DRIVE, NO_RECORDER, UNKNOWN }
        /// <summary>
        /// Static, so the DVD plan path can be read without an instance; DatName returns this same
        /// path for DVD.
        /// </summary>
        public static string DatDVD {
            get {
                return AppDomain.CurrentDomain.BaseDirectory + "dvd.bin";
            }
        }
        /// <summary>
        /// Static counterpart of DatDVD for dual-layer DVD; DatName returns it for DVD_DL.
        /// </summary>
        public static string DatDVD_DL
        {
            get
            {
                return AppDomain.CurrentDomain.BaseDirectory + "dvd-dl.bin";
            }
        }

        /// <summary>
        /// The dat file MediaCount writes for this media type, one per type, as each type's
        /// capacity gives its own plan: dvd.bin, dvd-dl.bin, bd.bin, cd.bin.
        /// </summary>
        public string DatName
        {
            get
            {
                switch (MediaType)
                {
                    case MEDIA_TYPE.DVD:
                        return DatDVD;
                    case MEDIA_TYPE.DVD_DL:
                        return DatDVD_DL;
                    default:
                        // Other types use the lower-cased enum name, so CD gives "cd.bin" and BD
                        // gives "bd.bin".
                        return AppDomain.CurrentDomain.BaseDirectory + MediaType.ToString().ToLower() + ".bin";
                }
            }
        }

        public MEDIA_TYPE MediaType { get; private set; }

        public RecoveryMediaRequirement(MEDIA_TYPE mediaType)
        {
            MediaType = mediaType;
        }

        /// <summary>
        /// Zero means "not yet worked out", so the getter below recomputes until it holds a
        /// non-zero count.
        /// </summary>
        int _MediaCount = 0;

        public int MediaCount {
            get {
                #region MediaCount
                // Once a non-zero count is cached, neither the dat file nor the disk is looked at
                // again for this instance.
                if (_MediaCount == 0)
                {
                    switch (MediaType)
                    {
                        case MEDIA_TYPE.CD:
                        case MEDIA_TYPE.DVD:
                        case MEDIA_TYPE.DVD_DL:
                        case MEDIA_TYPE.BD:
                            {
                                string datname = DatName;

                                if (MediaType == MEDIA_TYPE.DVD_DL) {
                                    LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format("DVD_DL"));
                                }



                                // An existing plan file is trusted as is and never rewritten here,
                                // so a stale plan stays in force until the file is deleted.
                                if (File.Exists(datname))
                                {
                                    INIParser parser = new INIParser(datname);
                                    // A non-numeric Count throws FormatException. A stored 0
                                    // leaves the cache unset, so each later read goes back to this
                                    // file.
                                    _MediaCount = Convert.ToInt32( parser.Read("MediaCount", "Count"));
                                    return _MediaCount;
                                }

                                // CreateNew only succeeds because the File.Exists check above
                                // returned false. FileShare.None keeps other openers out while the
                                // plan is written.
                                FileStream fileStream = new FileStream(datname, FileMode.CreateNew, FileAccess.Write, FileShare.None);
                                StreamWriter writer = new System.IO.StreamWriter(fileStream, Encoding.Unicode);


                                long firstDiscFilesSize = 0;
                                // Capacity in the same unit that UnitConvert.ByteToMB returns,
                                // since every size test below compares ByteToMB results against
                                // it.
                                int PieceSize = ConfigManager.MediaInfo.GetMediaCapacity(MediaType);
                                LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format("PieceSize={0}", PieceSize));

                                List<FilePairing> firstDiskFilesPairing = new List<FilePairing>();


                                #region MediaCount


                                // These files all go on disc 1; only their total size matters for
                                // the packing below.
                                List<FilePairing> imagefiles = RecoveryPartitionManager.GetImageCopyList(true);


                                firstDiskFilesPairing.AddRange(imagefiles);

                                foreach (FilePairing pairing in firstDiskFilesPairing)
                                {
                                    // Entries without a source path add nothing to the first-disc
                                    // size.
                                    if (pairing.SourcePathName != null)
                                    {
                                        System.IO.FileInfo sourceFileInfo = new System.IO.FileInfo(pairing.SourcePathName);

                                        firstDiscFilesSize += sourceFileInfo.Length;


                                        LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, string.Format("{0} Size:{1} Total Size:{2}", pairing.SourcePathName, sourceFileInfo.Length, firstDiscFilesSize));

                                    }
                                }

                                // 從第2片碟開始之後檔案大小的計算 offset
                                firstDiscFilesSize += (5 * 1024 * 1024); // 5M
                                LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, string.Format("Finished file search FirstDiscSystemFileSize {0}", firstDiscFilesSize));


                                LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, string.Format("---handle image swm file---"));
                                #region handle image swm file


                                // cnt counts the discs planned so far and ends up as the media
                                // count.
                                int cnt = 0;
                                long comparativeSize = 0;
                                List<FilePairing> swmfiles = new List<FilePairing>();
                                int index = 1;
                                string windowsinstall = RecoveryPartitionManager.GetImageFolder(RecoveryPartitionManager.BaseWimPathName);
                                string imageTargetName = @"\install.swm";
                                string windowsinstallFile = (String.Format("{0}{1}", windowsinstall, imageTargetName));
                                // Probes install.swm, then install2.swm, install3.swm and so on,
                                // stopping at the first missing name, so a gap in the numbering
                                // hides later parts.
                                while (File.Exists(windowsinstallFile))
                                {
                                    System.IO.FileInfo windowsSourceFileInfo = new System.IO.FileInfo(windowsinstallFile);
                                    FilePairing windowFile = new FilePairing(windowsinstallFile, imageTargetName, System.IO.FileAttributes.Normal, windowsSourceFileInfo.Length);

                                    // The insert index counts every file at least as large as the
                                    // new one, which keeps swmfiles sorted largest first with ties
                                    // in arrival order. For example, inserting 4 into lengths
                                    // [5,3,3] gives index 1, while inserting 3 gives index 3.
                                    int insertIndex = 0;
                                    foreach (FilePairing swm in swmfiles)
                                    {
                                        if (windowFile.Length <= swm.Length)
                                            insertIndex++;
                                    }


                                    swmfiles.Insert(insertIndex, windowFile);

                                    index++;
                                    imageTargetName = (String.Format(@"\install{0}.swm", index));
                                    windowsinstallFile = (String.Format("{0}{1}", windowsinstall, imageTargetName));
                                }

                                #endregion
                                LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, string.Format("--- handle FACTORY UPDATE SWM file ---"));
                                    #region handle FACTORY UPDATE SWM file
                                // The index is reset so the factory-update scan follows the same
                                // naming: factoryupdate.swm, then factoryupdate2.swm onward.
                                index = 1;
                                string factoryupdate = System.IO.Path.GetDirectoryName(RecoveryPartitionManager.FactoryUpdatePathRoot);
                                string factoryUpdateTargetName = (@"\factoryupdate.swm");
                                string factoryUpdatePathName = (String.Format("{0}{1}", factoryupdate, factoryUpdateTargetName));
                                while (File.Exists(factoryUpdatePathName))
                                {
                                    int insertIndex = 0;
                                    System.IO.FileInfo factoryupdateSourceFileInfo = new System.IO.FileInfo(factoryUpdatePathName);
                                    FilePairing factoryupdateFile = new FilePairing(factoryUpdatePathName, factoryUpdateTargetName, System.IO.FileAttributes.Normal, factoryupdateSourceFileInfo.Length);

                                    foreach (FilePairing swm in swmfiles)
                                    {
                                        if (factoryupdateFile.Length <= swm.Length)
                                            insertIndex++;
                                    }

                                    swmfiles.Insert(insertIndex, factoryupdateFile);


                                    index++;
                                    factoryUpdateTargetName = (String.Format(@"\factoryupdate{0}.swm", index));
                                    factoryUpdatePathName = (String.Format("{0}{1}", factoryupdate, factoryUpdateTargetName));
                                }

                                #endregion
                                LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, string.Format("--- handle FACTORY UPDATE WIM file ---"));
                                #region handle FACTORY UPDATE WIM file
                                factoryupdate = System.IO.Path.GetDirectoryName(RecoveryPartitionManager.FactoryUpdatePathRoot);
                                factoryUpdateTargetName = (@"\factoryupdate.wim");
                                factoryUpdatePathName = (String.Format("{0}{1}", factoryupdate, factoryUpdateTargetName));
                                // The single factoryupdate.wim joins the same sorted list, so it
                                // is packed just like a split part.
                                if (File.Exists(factoryUpdatePathName))
                                {
                                    int insertIndex = 0;
                                    System.IO.FileInfo factoryupdateSourceFileInfo = new System.IO.FileInfo(factoryUpdatePathName);
                                    FilePairing factoryupdateFile = new FilePairing(factoryUpdatePathName, factoryUpdateTargetName, System.IO.FileAttributes.Normal, factoryupdateSourceFileInfo.Length);

                                    foreach (FilePairing swm in swmfiles)
                                    {
                                        if (factoryupdateFile.Length <= swm.Length)
                                            insertIndex++;
                                    }

                                    swmfiles.Insert(insertIndex, factoryupdateFile);

                                }

                                #endregion
                                #endregion
                                #region Splitting disk n has (n-1, n+1) two dependencies
                                // Step 1 try to fill in part or all
                                // Handle swm file
                                // Disc 1 is planned even without split image files, as it carries the
                                // first disc's files.
                                long size = 0;
                                // Each pass plans one disc. Every pass after the first takes at
                                // least one file, so the loop ends once swmfiles is empty.
                                while (swmfiles.Count > 0 || cnt == 0)
                                {
                                    int i = 0;
                                    string key = "";

                                    List<FilePairing> singleMediaDependencyFiles = new List<FilePairing>();
                                    cnt++;
                                    size = 0;
                                    // Greedy pass over the remaining files, largest first; a file
                                    // that fits is removed, so the next one shifts into slot i and
                                    // i is not advanced. For example, with a capacity of 4000,
                                    // first-disc files of 1005 and parts of 3000, 2500 and 1200,
                                    // disc 1 takes 2500, since 3000+1005 is too big. Disc 2 takes
                                    // 3000, since 1200+3000 would overflow, and disc 3 takes 1200,
                                    // giving a count of 3.
                                    while (i < swmfiles.Count)
                                    {
                                        FilePairing file = swmfiles[i];
                                        if (cnt == 1)
                                        {
                                            comparativeSize = UnitConvert.ByteToMB(size + file.Length + firstDiscFilesSize);//當disk==1包含系統檔案大小
                                        }
                                        else
                                        {
                                            comparativeSize = UnitConvert.ByteToMB(size + file.Length);//當@disk>1其餘disk使用最普通運算
                                        }
                                        // A file larger than a whole disc goes alone on a disc after the
                                        // first, else it would never be placed.
                                        if (comparativeSize < PieceSize || (cnt > 1 && singleMediaDependencyFiles.Count == 0))
                                        {
                                            size = size + file.Length;
                                            key += System.IO.Path.GetFileName(file.SourcePathName);
                                            swmfiles.Remove(file);
                                            singleMediaDependencyFiles.Add(file);
                                        }
                                        else
                                        {
                                            i++;
                                        }
                                    }
                                    if (cnt == 1)
                                    {
                                        // The first-disc files are listed after the parts in the
                                        // [Disk0] section. Their size is added so that Size covers
                                        // the whole disc.
                                        singleMediaDependencyFiles.AddRange(firstDiskFilesPairing);// 這邊要加上第一顆disc的檔案 
                                        size += firstDiscFilesSize;
                                    }

                                    // comparativeSize here is whatever the last file examined
                                    // produced, not necessarily the disc's final total.
                                    LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, string.Format("MediaRequirement: Size is over with current disc. DiskCnt={0} compSize={1}", cnt, comparativeSize));
                                    // add disc final size information
                                    writer.WriteLine(string.Format(""));
                                    // Sections are numbered from zero, so disc 1 is written as
                                    // [Disk0].
                                    writer.WriteLine(string.Format("[Disk{0}]", cnt - 1));
                                    // Key is the part file names run together with no separator,
                                    // such as "install2.swmfactoryupdate.swm", and is empty for a
                                    // disc holding no parts.
                                    writer.WriteLine(string.Format("Key={0}", key));
                                    writer.WriteLine(string.Format("PieceMB={0}", PieceSize));
                                    // SizeMB truncates by integer division, while Size keeps the
                                    // exact byte count.
                                    writer.WriteLine(string.Format("SizeMB={0}", (size / 1024 / 1024)));
                                    writer.WriteLine(string.Format("Size={0}", size));

                                    int subIndex = 0;
                                    foreach (FilePairing pairing in singleMediaDependencyFiles)
                                    {
                                        subIndex++;
                                        // The numbering restarts at 1 in each section. Each source
                                        // value drops the first two characters of the source path.
                                        writer.WriteLine(string.Format("source{0}={1}", subIndex, pairing.SourcePathName.Substring(2)));
                                        writer.WriteLine(string.Format("target{0}={1}", subIndex, pairing.TargetPathName));
                                    }
                                }
                                #endregion
                                // The [MediaCount] section is written after all disc sections; it
                                // is the one read back on later calls.
                                _MediaCount = cnt;
                                writer.WriteLine(string.Format(""));
                                writer.WriteLine(string.Format("[MediaCount]"));
                                writer.WriteLine(string.Format("Count={0}", _MediaCount));
                                writer.Flush();
                                // Closing the writer also closes the FileStream beneath it, which
                                // releases the FileShare.None lock.
                                writer.Close();
                                break;
                            }
                        case MEDIA_TYPE.USB_FLASH_DRIVE:
                            {
                                // USB planning needs no file scan or plan file; the count is fixed
                                // at one.
                                _MediaCount = 1;
                                break;
                            }

                    }
                }
                #endregion

                // For NO_RECORDER and UNKNOWN no case matches, so 0 is returned.
                return _MediaCount;
            }
        }

        /// <summary>
        /// True when the image fills its discs so tightly that the factory-update data cannot share
        /// the last disc with it.
        /// </summary>
        public bool OnlyFactoryUpdateInLastPiece
        {
            get
            {
                switch (MediaType)
                {
                    case MEDIA_TYPE.CD:
                    case MEDIA_TYPE.DVD:
                    case MEDIA_TYPE.DVD_DL:
                    case MEDIA_TYPE.BD:
                        {
                            // Uses the same capacity unit as MediaCount, compared against ByteToMB
                            // results.
                            int PieceSize = ConfigManager.MediaInfo.GetMediaCapacity(MediaType);




                            // ( Wim factoryupdate ) to check factoryupdate + install.swm + factoryupdate.swm // factoryupdate.wim is not involved.
                            long SystemSize = RecoveryPartitionManager.GetImageSizeInByte(false);

                            SystemSize += RecoveryPartitionManager.GetFactorySizeInByte();// 考慮腳本更新所佔空間
                            long sizeMB = UnitConvert.ByteToMB(SystemSize);

                            // If the image measured this way plus the factory-update data fits on
                            // one disc, there is no separate last piece.
                            if (sizeMB <= PieceSize)
                                return false;


                            // windows + Osimage + restorefeactoryfilder
                            SystemSize = RecoveryPartitionManager.GetImageSizeInByte(true);
                            sizeMB = UnitConvert.ByteToMB(SystemSize);

              
                            // The factor of 1.0 forces floating-point division so Ceiling can
                            // round up. For example, 9000 over 4000 gives 3 discs.
                            int discCnt = (int)Math.Ceiling(sizeMB * 1.0 / PieceSize);
                     
                            long factorySizeMB = UnitConvert.ByteToMB(RecoveryPartitionManager.GetFactorySizeInByte());
                            // Free space left on the last disc. Continuing the example,
                            // 4000*3-9000 leaves 3000, so a factory-update size of 3500 returns
                            // true.
                            long RestSize = PieceSize * discCnt - sizeMB;
                            // if lastpiece restSize < factorySizeMB, it means lastpiece only left factoryupdate files.
                            if (RestSize < factorySizeMB)
                                return true;
                            else
                                return false;

                        }
                    case MEDIA_TYPE.USB_FLASH_DRIVE:
                        // A USB drive is a single medium, so it never has a factory-update-only
                        // last piece.
                        return false;
                    default:
                        // NO_RECORDER and UNKNOWN have no capacity to plan with.
                        throw new NotSupportedException("OnlyFactoryUpdateInLastPiece Not Supported");
                }

            }
        }

    }
}
