/*
 * Builds the Info.dat description of a recovery image and works out how many discs or drives that
 * image needs. GenerateInfoDat writes a UTF-16 INI-style file: the creation time, the image file
 * size and the image listing printed by Dism, one key-and-size section per piece when the image
 * spans several media, and the factory update folder size. Each piece key is a lowercase MD5 hex
 * string over sampled bytes of that piece's slice of the image, optionally followed by the decimal
 * byte total of the factory update folder. AppendStringToInfoDat adds lines to the same file
 * afterwards, and GetRequiredMediaCount sizes the image against one medium's capacity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Diagnostics;
using System.Windows.Controls;
using System.Windows;
using Rebecca.Units;
using BurnLibrary;
using System.Security.Cryptography;

namespace Rebecca.Managers
{
    public static class RecoveryMediaInfoManager
    {
        // 預設為10MB
        private const int encryptSizeInByte = 10485760;

        /// <summary>
        /// Given in MB. GenerateInfoDat converts it to bytes and passes it as the offset that
        /// shortens the first piece.
        /// </summary>
        public const int sizeDefaultPE = 800;

        /// <summary>
        /// 產生Image的資訊(Info.dat)
        /// </summary>
        public static void GenerateInfoDat(RecoveryMediaRequirement mediaRequirement, string outputPathName)
        {
            LogManager.NewLine();
            LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, String.Format("--- start ---"));

            LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, String.Format("    [IN] mediaRequirement(MediaType = {0}, MediaCount = {1}, OnlyFactoryUpdateInLastPiece = {2})", mediaRequirement.MediaType, mediaRequirement.MediaCount, mediaRequirement.OnlyFactoryUpdateInLastPiece));
            LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, String.Format("    [IN] outputPathName = {0}", outputPathName));

            StreamWriter sw = null;
            try
            {
                // Deleted first because CreateNew below throws when the file already exists.
                if (File.Exists(outputPathName) == true)
                {
                    File.Delete(outputPathName);
                }

                FileStream infoFs = new FileStream(outputPathName, FileMode.CreateNew, FileAccess.Write, FileShare.None);
                // Encoding.Unicode is UTF-16 little-endian. AppendStringToInfoDat uses the same
                // encoding, so appended lines match the rest of the file.
                sw = new StreamWriter(infoFs, Encoding.Unicode);

                sw.WriteLine(String.Format("[General]"));

                /* [General - CreateTime] */

                DateTime currentTime = DateTime.Now;
                // Local time: a four-digit year, month and day joined by hyphens, then hour,
                // minute and second, also joined by hyphens, each zero-padded to two digits.
                sw.WriteLine(String.Format("CreateTime={0:D4}-{1:D2}-{2:D2} {3:D2}-{4:D2}-{5:D2}", currentTime.Year, currentTime.Month, currentTime.Day, currentTime.Hour, currentTime.Minute, currentTime.Second));
                sw.WriteLine();


                sw.WriteLine(String.Format("[ImageInfo]"));

                /* [ImageInfo - Size] */
                FileInfo WimPathNameInfo = new FileInfo(RecoveryPartitionManager.BaseWimPathName);
                long size = 0;
                // A missing image file gives Size=0 rather than an error, and the Dism call below
                // still runs on the same path.
                if (WimPathNameInfo.Exists)
                {
                    size = WimPathNameInfo.Length;
                }
                sw.WriteLine(String.Format("Size={0}", size));

                StringBuilder sb = new StringBuilder();

                /* 以Dism /Get-WimInfo /WimFile:<WimPathName> 的方式取出Image的大小 */
                ProcessStartInfo ProcessInfo = new ProcessStartInfo();
                ProcessInfo.FileName = ConfigManager.Dism.ExePath;
                ProcessInfo.Arguments = String.Format(@"/Get-WimInfo /WimFile:{0}", RecoveryPartitionManager.BaseWimPathName);
                ProcessInfo.UseShellExecute = false;
                ProcessInfo.RedirectStandardOutput = true;
                ProcessInfo.WindowStyle = ProcessWindowStyle.Hidden;
                ProcessInfo.CreateNoWindow = true;

                Process execProcess = new Process();
                execProcess.StartInfo = ProcessInfo;
                execProcess.Start();

                bool isContentStart = false;
                string outputLine;
                // Standard output is read to its end before WaitForExit, so the child cannot block
                // on a full output pipe. Copying begins at the first line containing "Index" and
                // stops before the next line containing "The operation". A later "Index" line
                // would start copying again.
                while ((outputLine = execProcess.StandardOutput.ReadLine()) != null)
                {
                    if (isContentStart == false)
                    {
                        if (outputLine.IndexOf("Index") >= 0)
                        {
                            isContentStart = true;
                        }
                    }
                    else
                    {
                        if (outputLine.IndexOf("The operation") >= 0)
                        {
                            isContentStart = false;
                        }
                    }

                    if (isContentStart == true)
                    {
                        sb.AppendFormat("{0}\r\n", outputLine);
                    }
                }
                execProcess.WaitForExit();
                int errorCode = execProcess.ExitCode;
                execProcess.Close();


                // A failing Dism run still leaves the file usable: the exit code is recorded as an
                // ErrorCode line in the [ImageInfo] section.
                if (errorCode != 0)
                {
                    sb.AppendFormat("ErrorCode={0}\r\n", errorCode);
                }

                sw.Write(sb.ToString());


                /* [DiskX - ImageTail/FactoryUpdate] */
                if (mediaRequirement.MediaCount != 1)
                {
                    // Both values go to SplitMergeManager and GenerateMD5 in the same roles: the
                    // first as the offset, the second as the piece size.
                    long unitSizeByte = UnitConvert.MBToByte(sizeDefaultPE);
                    long capacityByte = UnitConvert.MBToByte(ConfigManager.MediaInfo.GetMediaCapacity(mediaRequirement.MediaType));
                    for (int nn = 0; nn < mediaRequirement.MediaCount; nn++)
                    {
                        // nthPiece is 1-based for the helpers, while the section header below uses
                        // the 0-based nn, so piece 1 is written as [Disk0].
                        int nthPiece = (nn + 1);

                        long DataSizeInByte = 0;
                        string strKey = "";

                        // Every piece but the last is keyed and sized by its slice of the image
                        // alone.
                        if (nthPiece != mediaRequirement.MediaCount)
                        {
                            strKey = GenerateMD5(RecoveryPartitionManager.BaseWimPathName, "", unitSizeByte, capacityByte, nthPiece);
                            DataSizeInByte = SplitMergeManager.GetDataSizeInPiece(RecoveryPartitionManager.BaseWimPathName, unitSizeByte, capacityByte, nthPiece);
                        }
                        else
                        {
                            // The last piece always counts the factory update folder size. Its key
                            // covers only the folder when OnlyFactoryUpdateInLastPiece is set,
                            // because the empty file path makes GenerateMD5 skip the image.
                            // Otherwise the key covers the image tail plus the folder.
                            DataSizeInByte += RecoveryPartitionManager.GetFactorySizeInByte();

                            if (mediaRequirement.OnlyFactoryUpdateInLastPiece == true)
                            {
                                strKey = GenerateMD5("", RecoveryPartitionManager.FactoryUpdatePathRoot);
                            }
                            else
                            {
                                strKey = GenerateMD5(RecoveryPartitionManager.BaseWimPathName, RecoveryPartitionManager.FactoryUpdatePathRoot, unitSizeByte, capacityByte, nthPiece);

                                DataSizeInByte += SplitMergeManager.GetDataSizeInPiece(RecoveryPartitionManager.BaseWimPathName, unitSizeByte, capacityByte, nthPiece);
                            }
                        }

                        sw.WriteLine(String.Format(@""));
                        sw.WriteLine(String.Format(@"[Disk{0}]", nn));

                        /* [DiskX - ImageTail] */

                        sw.WriteLine(String.Format("Key={0}", strKey));
                        sw.WriteLine(String.Format("Size={0}", DataSizeInByte));
                    }
                }


                /* [FactoryUpdate] */

                long factoryUpdateSize = RecoveryPartitionManager.GetFactorySizeInByte();

                sw.WriteLine(String.Format(@""));
                sw.WriteLine(String.Format(@"[FactoryUpdate]"));
                sw.WriteLine(String.Format("Size={0}", factoryUpdateSize));


                sw.Flush();
            }
            catch (Exception ex)
            {
                string caption = String.Format("RecoveryMediaInfoManager.GenerateInfoDat");
                LogManager.LogException(caption, ex);
            }
            finally
            {
                // Closing here also flushes whatever was written before an exception, so a failed
                // run leaves a partial file behind.
                if (sw != null)
                {
                    sw.Close();
                }
                sw = null;
            }
            LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, String.Format("--- end ---"));

        }

        /// <summary>
        /// Opens the file in append mode, creating it when missing, and adds outputString as one
        /// line. Failures are logged, not thrown.
        /// </summary>
        public static void AppendStringToInfoDat(string outputString, string outputPathName)
        {
            StreamWriter sw = null;
            try
            {
                FileStream infoFs = new FileStream(outputPathName, FileMode.Append, FileAccess.Write, FileShare.None);
                sw = new StreamWriter(infoFs, Encoding.Unicode);

                sw.WriteLine(outputString);
                sw.Flush();

            }
            catch (Exception ex)
            {
                string caption = String.Format("RecoveryMediaInfoManager.AppendStringToInfoDat");
                LogManager.LogException(caption, ex);
            }
            finally
            {
                if (sw != null)
                {
                    sw.Close();
                }
                sw = null;
            }
        }

        /// <summary>
        /// For optical media, an image that fits in one piece, measured by
        /// GetImageSizeInByte(false) in whole MB, needs one piece. Otherwise the count comes from
        /// GetImageSizeInByte(true). Example: a capacity of 4000 MB and a second size of 9000 MB
        /// give ceil(9000 / 4000) = 3. A USB flash drive always counts as 1, and any other type as
        /// 0.
        /// </summary>
        public static int GetRequiredMediaCount(RecoveryMediaRequirement.MEDIA_TYPE mediaType)
        {
            switch (mediaType)
            {
                case RecoveryMediaRequirement.MEDIA_TYPE.CD:
                case RecoveryMediaRequirement.MEDIA_TYPE.DVD:
                case RecoveryMediaRequirement.MEDIA_TYPE.DVD_DL:
                case RecoveryMediaRequirement.MEDIA_TYPE.BD:
                    {
                        int singlePieceCapacityMB = ConfigManager.MediaInfo.GetMediaCapacity(mediaType);
                        long imageSizeInByte = RecoveryPartitionManager.GetImageSizeInByte(false);
                        // Rounds up, so even a single byte counts as 1 MB.
                        int imageSizeInMB = (int)Math.Ceiling(imageSizeInByte * 1.0 / 1024 / 1024);

                        int multiMediaCount = 0;

                        if (imageSizeInMB <= singlePieceCapacityMB)
                        {
                            multiMediaCount = 1;
                        }
                        else
                        {
                            imageSizeInByte = RecoveryPartitionManager.GetImageSizeInByte(true);
                            imageSizeInMB = (int)Math.Ceiling(imageSizeInByte * 1.0 / 1024 / 1024);
                            multiMediaCount = (int)Math.Ceiling(imageSizeInMB * 1.0 / singlePieceCapacityMB);
                        }

                        return multiMediaCount;
                    }
                case RecoveryMediaRequirement.MEDIA_TYPE.USB_FLASH_DRIVE:
                    {
                        return 1;
                    }
                default:
                    {
                        break;
                    }
            }

            return 0;
        }



        /// <summary>
        /// Adds the length of every file under pathRoot to size, recursing into each subfolder. It
        /// assumes the folder exists; exceptions from listing are not caught here and reach the
        /// caller.
        /// </summary>
        private static void GetDirSize(string pathRoot, ref long size)
        {

            DirectoryInfo d = new DirectoryInfo(pathRoot);
            FileInfo[] fis = d.GetFiles();
            foreach (FileInfo fi in fis)
            {
                size = size + fi.Length;
            }
            DirectoryInfo[] dis = d.GetDirectories();
            foreach (DirectoryInfo di in dis)
            {
                GetDirSize(di.FullName, ref size);
            }
        }

        /// <summary>
        /// Returns the folder's total byte count as a decimal string, or an empty string when the
        /// folder does not exist.
        /// </summary>
        private static string GenerateDirString(string pathRoot)
        {
            string returnString = "";

            if (Directory.Exists(pathRoot))
            {
                long outputSize = 0;
                GetDirSize(pathRoot, ref outputSize);

                returnString = Convert.ToString(outputSize);
            }
            

            return returnString;
        }

        /// <summary>
        /// Hashes one piece of the image. Piece 1 starts at 0 with length pieceSizeInByte minus
        /// offsetInByte. Piece n starts at pieceSizeInByte × (n − 1) minus offsetInByte, with
        /// length pieceSizeInByte. Example in MB: a piece size of 4000 and an offset of 800 give
        /// piece 1 the bytes 0 to 3200, and piece 3 a start at 7200 for 4000. Returns an empty
        /// string when neither the file nor the folder exists.
        /// </summary>
        private static string GenerateMD5(string filePath, string factoryUpdatePathRoot, long offsetInByte, long pieceSizeInByte, int nthPiece)
        {
            string returnString = "";

            if (!File.Exists(filePath) && !Directory.Exists(factoryUpdatePathRoot))
            {
                return returnString;
            }



            byte[] ImageData = null;
            if (File.Exists(filePath))
            {
                long dataOffset = 0;
                long dataSize = 0;

                if (nthPiece == 1)
                {
                    dataOffset = 0;
                    dataSize = pieceSizeInByte - offsetInByte;
                }
                else
                {
                    dataOffset = pieceSizeInByte * (nthPiece - 1) - offsetInByte;
                    dataSize = pieceSizeInByte;
                }


                BinaryReader ImageReader = new BinaryReader(File.OpenRead(filePath));
                try
                {
                    ImageReader.BaseStream.Position = dataOffset;
                    // Clamped to the file end, so the last piece may be shorter. Example: for a
                    // 9000 MB file, piece 3 starting at 7200 gets 1800. If the start lies past the
                    // end, this value is negative and ReadBytes below throws, which yields an
                    // empty key.
                    long realSize = Math.Min(dataSize, ImageReader.BaseStream.Length - ImageReader.BaseStream.Position);

                    if (realSize >= (encryptSizeInByte * 2))
                    {
                        ImageData = new byte[encryptSizeInByte * 2];

                        byte[] tmpArr = ImageReader.ReadBytes(encryptSizeInByte);
                        tmpArr.CopyTo(ImageData, 0);


                        // The second block is the last encryptSizeInByte bytes of the range, so
                        // the middle of a large range never enters the hash.
                        ImageReader.BaseStream.Position = (dataOffset + realSize - encryptSizeInByte);
                        tmpArr = ImageReader.ReadBytes(encryptSizeInByte);
                        tmpArr.CopyTo(ImageData, encryptSizeInByte);

                        LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, String.Format("Case I"));
                    }
                    else
                    {
                        ImageData = ImageReader.ReadBytes((int)realSize);

                        LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, String.Format("Case II"));
                    }
                }
                catch (Exception ex)
                {
                    string caption = String.Format("RecoveryMediaInfoManager.GenerateMD5");
                    LogManager.LogException(caption, ex);
                    // No key from data that could not be read whole.
                    return returnString;
                }
                finally
                {
                    ImageReader.Close();
                }
            }

            byte[] DirStringData = null;
            if (Directory.Exists(factoryUpdatePathRoot))
            {
                // The folder part is the size digits cast to bytes, one byte per character, so
                // each decimal digit keeps its ASCII value.
                string dirSizeString = GenerateDirString(factoryUpdatePathRoot);
                DirStringData = new byte[dirSizeString.Length];
                for (int nn = 0; nn < dirSizeString.Length; nn++)
                {
                    DirStringData[nn] = (byte)dirSizeString[nn];
                }
            }


            byte[] SumData = null;
            int ImageDataLength = 0;
            int DirStringDataLength = 0;

            if (ImageData != null)
            {
                ImageDataLength = ImageData.Length;
            }
            if (DirStringData != null)
            {
                DirStringDataLength = DirStringData.Length;
            }

            // Image bytes come first, then the folder digits, so the key changes when either the
            // sampled data or the folder total changes.
            SumData = new byte[ImageDataLength + DirStringDataLength];
            if (ImageData != null)
            {
                ImageData.CopyTo(SumData, 0);
            }
            if (DirStringData != null)
            {
                DirStringData.CopyTo(SumData, ImageDataLength);
            }

            try
            {
                MD5 md5 = MD5.Create();
                byte[] Hash = md5.ComputeHash(SumData);

                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < Hash.Length; i++)
                {
                    // Two lowercase hex digits per byte of the 16-byte MD5 give a 32-character
                    // key.
                    sb.Append(Hash[i].ToString("x2"));
                }
                returnString = sb.ToString();

            }
            catch (Exception ex)
            {
                string caption = String.Format("RecoveryMediaInfoManager.GenerateMD5");
                LogManager.LogException(caption, ex);
            }

            return returnString;
        }


        /// <summary>
        /// Works like the piece overload but over the whole file from its start, sampling the first
        /// and last encryptSizeInByte bytes when the file is at least twice that long.
        /// GenerateInfoDat calls it with an empty file path so that only the folder size is hashed.
        /// </summary>
        private static string GenerateMD5(string filePath, string factoryUpdatePathRoot)
        {
            string returnString = "";

            if (!File.Exists(filePath) && !Directory.Exists(factoryUpdatePathRoot))
            {
                return returnString;
            }

            byte[] ImageData = null;
            if (File.Exists(filePath))
            {
                BinaryReader ImageReader = new BinaryReader(File.OpenRead(filePath));
                try
                {
                    ImageReader.BaseStream.Position = 0;
                    long realSize = ImageReader.BaseStream.Length;


                    if (realSize >= (encryptSizeInByte * 2))
                    {
                        ImageData = new byte[encryptSizeInByte * 2];

                        byte[] tmpArr = ImageReader.ReadBytes(encryptSizeInByte);
                        tmpArr.CopyTo(ImageData, 0);


                        ImageReader.BaseStream.Position = (realSize - encryptSizeInByte);
                        tmpArr = ImageReader.ReadBytes(encryptSizeInByte);
                        tmpArr.CopyTo(ImageData, encryptSizeInByte);

                        LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, String.Format("Case I"));
                    }
                    else
                    {
                        ImageData = ImageReader.ReadBytes((int)realSize);

                        LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, String.Format("Case II"));
                    }
                }
                catch (Exception ex)
                {
                    string caption = String.Format("RecoveryMediaInfoManager.GenerateMD5");
                    LogManager.LogException(caption, ex);
                    // No key from data that could not be read whole.
                    return returnString;
                }
                finally
                {
                    ImageReader.Close();
                }
            }

            byte[] DirStringData = null;
            if (Directory.Exists(factoryUpdatePathRoot))
            {
                string dirSizeString = GenerateDirString(factoryUpdatePathRoot);
                DirStringData = new byte[dirSizeString.Length];
                for (int nn = 0; nn < dirSizeString.Length; nn++)
                {
                    DirStringData[nn] = (byte)dirSizeString[nn];
                }
            }


            byte[] SumData = null;
            int ImageDataLength = 0;
            int DirStringDataLength = 0;

            if (ImageData != null)
            {
                ImageDataLength = ImageData.Length;
            }
            if (DirStringData != null)
            {
                DirStringDataLength = DirStringData.Length;
            }

            SumData = new byte[ImageDataLength + DirStringDataLength];
            if (ImageData != null)
            {
                ImageData.CopyTo(SumData, 0);
            }
            if (DirStringData != null)
            {
                DirStringData.CopyTo(SumData, ImageDataLength);
            }

            try
            {
                MD5 md5 = MD5.Create();
                byte[] Hash = md5.ComputeHash(SumData);

                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < Hash.Length; i++)
                {
                    sb.Append(Hash[i].ToString("x2"));
                }
                returnString = sb.ToString();

            }
            catch (Exception ex)
            {
                string caption = String.Format("RecoveryMediaInfoManager.GenerateMD5");
                LogManager.LogException(caption, ex);
            }

            return returnString;

        }

    }
}
