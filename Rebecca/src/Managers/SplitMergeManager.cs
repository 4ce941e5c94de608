using System;
using System.Linq;
using System.Windows;

namespace Rebecca.Managers
{
    class SplitMergeManager
    {
        #region Worker Function
        /// <summary>
        /// Split file
        /// </summary>
        /// <param name="worker"></param>
        /// <param name="sourcePathName"></param>
        /// <param name="destPathName"></param>
        /// <param name="offsetSize">unit = MB</param>
        /// <param name="pieceSize"></param>
        /// <returns>
        ///     true: complete with OK
        ///     false: fail
        /// </returns>
        static public bool Worker_SplitFile(System.ComponentModel.BackgroundWorker worker, 
                                            string sourcePathName, 
                                            string destPathName, 
                                            long offsetSize, 
                                            long pieceSize)
        {
            // create a record
            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format("--- start ---"));
            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format("    [IN] sourcePathName = {0}", sourcePathName));
            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format("    [IN] destPathName = {0}", destPathName));
            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format("    [IN] offsetSize = {0}", offsetSize));
            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format("    [IN] pieceSize = {0}", pieceSize));

            // check source file exist
            if (!System.IO.File.Exists(sourcePathName))
            {
                // report progress -1
                worker.ReportProgress(-1);
                // return false
                return false;
            }

            // get file length
            long fileLength = 0;
            System.IO.BinaryReader binReader = new System.IO.BinaryReader(System.IO.File.Open(sourcePathName, System.IO.FileMode.Open));
            fileLength = binReader.BaseStream.Length;
            binReader.Close();
            int maxNth = 0;
            long offsetSizeInByte = UnitConvert.MBToByte(offsetSize);
            long pieceSizeInByte = UnitConvert.MBToByte(pieceSize);

            // calculate the max nth
            maxNth = (int)Math.Ceiling((fileLength + offsetSizeInByte) / (double)pieceSizeInByte);

            // do split by calling Worker_SplitFile(nthPiece)
            try
            {
                for (int i = 0; i < maxNth; i++)
                {
                    // generate a new file name
                    string newFileName = string.Format("{0}-{1}.bin", destPathName, i + 1);

                    // split file
                    bool bSplit = Worker_SplitFile(worker, sourcePathName, newFileName, offsetSize, pieceSize, i + 1);

                    // check split status
                    if (bSplit == false)
                    {
                        // report progress -1
                        worker.ReportProgress(-1);
                        // return false
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                string funcName = string.Format("SplitMergeManager.Worker_SplitFile");
                LogManager.LogException(funcName, ex);
                // report progress -1
                worker.ReportProgress(-1);
                // return false;
                return false;
            }

            // create a record
            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, "--- end ---");

            return true;
        }

        /// <summary>
        /// GetDataSizeInPiece
        /// </summary>
        /// <param name="sourceFileName"></param>
        /// <param name="offsetSizeInByte"></param>
        /// <param name="pieceSizeInByte"></param>
        /// <param name="nthPiece"></param>
        /// <returns>num of bytes</returns>
        static public long GetDataSizeInPiece(string sourceFileName,
                                            long offsetSizeInByte,
                                            long pieceSizeInByte,
                                            int nthPiece)
        {
            long ret = 0;
            // check source file exist
            if (!System.IO.File.Exists(sourceFileName))
            {
                return ret;
            }

            // get file length
            System.IO.FileInfo fInfo = new System.IO.FileInfo(sourceFileName);

            long fileLengthDistributed = fInfo.Length + offsetSizeInByte;

            int maxNth = (int)Math.Ceiling(fileLengthDistributed * 1.0 / pieceSizeInByte);

            if (maxNth == 1)
            {
                ret = fInfo.Length;
            }
            else if (nthPiece == 1)
            {
                ret = pieceSizeInByte - offsetSizeInByte;
            }
            else if (nthPiece < maxNth)
            {
                ret = pieceSizeInByte;
            }
            else if (nthPiece == maxNth)
            {
                ret = fileLengthDistributed - (pieceSizeInByte * (nthPiece - 1));
            }

            return ret;
        }

        /// <summary>
        /// Split file
        /// </summary>
        /// <param name="worker"></param>
        /// <param name="sourcePathName"></param>
        /// <param name="destPathName"></param>
        /// <param name="offsetSize">unit = MB</param>
        /// <param name="pieceSize"></param>
        /// <param name="nthPiece">number of piece of size</param>
        /// <returns>
        ///     true: complete with OK
        ///     false: fail
        /// </returns>
        static public bool Worker_SplitFile(System.ComponentModel.BackgroundWorker worker,
                                            string sourcePathName,
                                            string destPathName,
                                            long offsetSize,
                                            long pieceSize,
                                            int nthPiece)
        {
            // create a record
            LogManager.NewLine();
            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format("--- start ---"));
            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format("    [IN] sourcePathName = {0}", sourcePathName));
            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format("    [IN] destPathName = {0}", destPathName));
            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format("    [IN] offsetSize = {0}", offsetSize));
            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format("    [IN] pieceSize = {0}", pieceSize));
            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format("    [IN] nthPiece = {0}", nthPiece));
            // check nthPart
            if (nthPiece < 1)
            {
                // report progress -1
                worker.ReportProgress(-1);
                // return false
                return false;
            }

            // check source file exist
            if (!System.IO.File.Exists(sourcePathName))
            {
                // report progress -1
                worker.ReportProgress(-1);
                // return false
                return false;
            }

            // check if the target file exist
            bool bTargetFileExist = System.IO.File.Exists(destPathName);

            // check needs of distribution
            System.IO.BinaryReader binReader = null;
            System.IO.BinaryWriter binWriter = null;

            // convert units
            offsetSize = UnitConvert.MBToByte(offsetSize);
            pieceSize = UnitConvert.MBToByte(pieceSize);

            try
            {
                // if the target file exist, delete it
                if (bTargetFileExist)
                {
                    System.IO.File.Delete(destPathName);
                }

                // set reader
                binReader = new System.IO.BinaryReader(System.IO.File.Open(sourcePathName, System.IO.FileMode.Open));

                // set splitter
                if (nthPiece == 1)
                {
                    binReader.BaseStream.Position = 0;
                }
                else
                {
                    binReader.BaseStream.Position = ((pieceSize * (nthPiece - 1)) - offsetSize);
                }

                if (binReader.BaseStream.Position < binReader.BaseStream.Length)
                {
                    // adjust the remain size
                    long remainSize = 0;
                    if (nthPiece == 1)
                    {
                        remainSize = pieceSize - offsetSize;
                    }
                    else
                    {
                        remainSize = pieceSize;
                    }

                    long distributeSize = Math.Min(remainSize, binReader.BaseStream.Length - binReader.BaseStream.Position);

                    // set writer
                    binWriter = new System.IO.BinaryWriter(System.IO.File.Open(destPathName, System.IO.FileMode.OpenOrCreate));

                    // do write loop
                    while (binWriter.BaseStream.Length < remainSize && binReader.BaseStream.Position < binReader.BaseStream.Length)
                    {
                        // calculate the remain piece and occupied piece
                        long diffSize = remainSize - binWriter.BaseStream.Position;

                        byte[] buffer = null;

                        // read nth KB in 1 time
                        if (diffSize < 10240) // 10 KB
                        {
                            buffer = binReader.ReadBytes((int)diffSize);
                        }
                        else
                        {
                            buffer = binReader.ReadBytes(10240);
                        }

                        binWriter.Write(buffer);

                        // report progress
                        if (worker != null
                            && worker.WorkerReportsProgress == true)
                        {
                            double percent = (double)binWriter.BaseStream.Length / (double)(distributeSize);
                            if (((int)((percent * 10000) % 100)) == 0)
                            {
                                Rebecca.Units.ProgressInfo progressInfo = new Rebecca.Units.ProgressInfo(Rebecca.Units.PROGRESS_STAGE.SPLIT_FILE);
                                progressInfo.Percentage = (int)(percent * 100);
                                worker.ReportProgress((int)progressInfo.Percentage, progressInfo);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                string funcName = string.Format("SplitMergeManager.Worker_SplitFile");
                LogManager.LogException(funcName, ex);
                // return false;
                return false;
            }
            finally
            {
                if (binReader != null)
                {
                    binReader.Close();
                    binReader = null;
                }

                if (binWriter != null)
                {
                    binWriter.Close();
                    binWriter = null;
                }
            }

            // create a record
            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format("--- end ---"));
            return true;
        }

        /// <summary>
        /// MergeFiles
        /// </summary>
        /// <returns>
        ///     true: complete with OK
        ///     false: fail
        /// </returns>
        static public bool Worker_MergeFiles(System.ComponentModel.BackgroundWorker worker,
                                            string sourceBasePathName,
                                            string outputPathName)
        {
            /* format of sourceBasePathName:
             *  first piece of sourceBasePathName : "{0}-1.bin"
             *  second piece of sourceBasePathName: "{0}-2.bin"
             *  third piece of sourceBasePathName : "{0}-3.bin"
             *  and so on ...
             * */
            // create a record
            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, "--- start ---");
            // check output file name not exist
            if (System.IO.File.Exists(outputPathName))
            {
                // return false
                return false;
            }

            // set writer
            System.IO.BinaryWriter binWriter = new System.IO.BinaryWriter(System.IO.File.Open(outputPathName, System.IO.FileMode.CreateNew));
            System.IO.BinaryReader binReader = null;

            try
            {
                // get the first source file name
                int fileIndex = 1;
                string sourceFileName = string.Format("{0}-{1}.bin", sourceBasePathName, fileIndex);

                // until no more source files
                while (System.IO.File.Exists(sourceFileName))
                {
                    // set reader
                    binReader = new System.IO.BinaryReader(System.IO.File.Open(sourceFileName, System.IO.FileMode.Open));

                    // until source file end
                    while (binReader.BaseStream.Position < binReader.BaseStream.Length)
                    {
                        // calculate the remain piece and occupied piece
                        long diffSize = binReader.BaseStream.Length - binReader.BaseStream.Position;

                        byte[] buffer = null;

                        // read nth KB in 1 time
                        if (diffSize < 10240) // 10 KB
                        {
                            buffer = binReader.ReadBytes((int)diffSize);
                        }
                        else
                        {
                            buffer = binReader.ReadBytes(10240);
                        }

                        // write
                        binWriter.Write(buffer);
                    }

                    //close reader
                    binReader.Close();

                    // get next source file name
                    fileIndex++;
                    sourceFileName = string.Format("{0}-{1}.bin", sourceBasePathName, fileIndex);
                }
            }
            catch (Exception ex)
            {
                string funcName = string.Format("SplitMergeManager.Worker_MergeFiles");
                LogManager.LogException(funcName, ex);
                // return false;
                return false;
            }
            finally
            {
                // close the reader of a piece that failed, and the writer
                if (binReader != null)
                {
                    binReader.Close();
                }
                binWriter.Close();
            }

            // create a record
            LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, "--- end ---");
            return true;
        }
        #endregion
    }
}
