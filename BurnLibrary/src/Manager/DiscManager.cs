/*
 * Reads what the drive reports about its current disc and returns it as a DiscInfo. The public
 * overload checks the drive letter, gets a data-writer COM object for that drive from
 * RecorderManager, hands it to the private overload that reads the media properties, and always
 * releases the COM object at the end. Each overload raises the log indent on entry and lowers it
 * in its finally block, so its entries nest under the caller's. Both return 0 on success or an
 * error code, and discInfo stays null on any failure before it is built.
 */
using System;
using BurnLibrary.Info;
using BurnLibrary.LogManager;
using Storage.Interop.IMAPIv2;

namespace BurnLibrary.Manager
{
    public static class DiscManager
    {
        /// <summary>
        /// Get a disc information
        /// </summary>
        /// <param name="driveLetter"></param>
        /// <param name="discInfo"></param>
        /// <returns></returns>
        public static int GetDiscInfo(string driveLetter, out DiscInfo discInfo)
        {
            // Paired with DecreaseLogLevel in the finally block, so every return path puts the log
            // indent back.
            LogWriter.IncreaseLogLevel();

            const string FUNCTION_NAME = "DiscManager.GetDiscInfo";
            LogWriter.WriteLog(string.Format("***** {0} - Start *****",
                                             FUNCTION_NAME));
            LogWriter.WriteLog(string.Format("Recorder Drive: {0}",
                                             driveLetter));

            discInfo = null;
            MsftDiscFormat2Data burner = null;
            try
            {
                // Passed by reference, so the value used from here on is whatever
                // IsDriveLetterValid leaves in it.
                if (RecorderInfo.IsDriveLetterValid(ref driveLetter) == false)
                {
                    // Caught below, logged, and returned to the caller as an HRESULT.
                    throw new Exception("Drive letter is invalid.");
                }

                int ret = RecorderManager.GetBurnerObject(driveLetter, out burner);
                if (ret != (int)ERROR_STATUS.SUCCESS)
                {
                    return ret;
                }

                ret = GetDiscInfo(burner, out discInfo);
                if (ret != (int)ERROR_STATUS.SUCCESS)
                {
                    return ret;
                }

                LogWriter.WriteLog("Success.");
                return (int)ERROR_STATUS.SUCCESS;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(FUNCTION_NAME, ex);
                return System.Runtime.InteropServices.Marshal.GetHRForException(ex);
            }
            finally
            {
                if (burner != null)
                {
                    // Released on every path, including failures after the object was obtained.
                    System.Runtime.InteropServices.Marshal.FinalReleaseComObject(burner);
                    burner = null;
                }
                LogWriter.WriteLog(string.Format("***** {0} - End *****",
                                                 FUNCTION_NAME));
                LogWriter.DecreaseLogLevel();
            }
        }

        private static int GetDiscInfo(MsftDiscFormat2Data burner, out DiscInfo discInfo)
        {
            LogWriter.IncreaseLogLevel();

            const string FUNCTION_NAME = "DiscManager.GetDiscInfo";
            LogWriter.WriteLog(string.Format("***** {0} - Start *****",
                                             FUNCTION_NAME));
            discInfo = null;
            try
            {
                LogWriter.WriteLog(string.Format("Recorder Drive: {0}",
                                                 burner.Recorder.VolumePathNames.GetValue(0)));

                long capacity = 0;
                bool isFinalized = false;
                // Exact equality: only a status made up of exactly WriteProtected and
                // UnsupportedMedia counts as finalized, with capacity left at 0; any other
                // combination reads the sector count.
                if(burner.CurrentMediaStatus == (Format2DataMediaState.WriteProtected | Format2DataMediaState.UnsupportedMedia))
                {
                    isFinalized = true;
                }
                else
                {
                    // Cast to long before multiplying so the product is computed in 64 bits; for
                    // example, 1,000 sectors give 2,048,000 bytes.
                    capacity = (long)burner.TotalSectorsOnMedia * DiscInfo.SECTOR_SIZE;
                }

                discInfo = new DiscInfo((DISC_TYPE)burner.CurrentPhysicalMediaType,
                                        capacity,
                                        burner.MediaHeuristicallyBlank,
                                        isFinalized);

                // The return value is not checked, so a speed that is rejected as a duplicate or
                // as zero or below is only logged and skipped.
                for (int i = 0; i < burner.SupportedWriteSpeeds.Length; i++)
                {
                    discInfo.AddSupportedWriteSpeed((int)burner.SupportedWriteSpeeds.GetValue(i));
                }

                LogWriter.WriteLog("Success.");
                return (int)ERROR_STATUS.SUCCESS;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(FUNCTION_NAME, ex);
                return System.Runtime.InteropServices.Marshal.GetHRForException(ex);
            }
            finally
            {
                LogWriter.WriteLog(string.Format("***** {0} - End *****",
                                                 FUNCTION_NAME));
                LogWriter.DecreaseLogLevel();
            }
        }
    }
}
