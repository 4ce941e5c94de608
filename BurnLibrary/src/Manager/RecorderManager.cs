/*
 * Finds the machine's optical recorders through IMAPI2 and answers questions about them: the list
 * of recorders with their identity and supported profiles, whether a drive letter belongs to a
 * recorder, whether a disc is in it, and a data-writer COM object bound to it. Drive letters are
 * checked and brought to the "X:\" form with RecorderInfo.IsDriveLetterValid before use. Each call
 * raises the log indent on entry and lowers it in its finally block, returns 0 on success or an
 * error code, and releases every COM object it made except the one it hands out.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using BurnLibrary.Info;
using BurnLibrary.LogManager;
using Storage.Interop.IMAPIv2;

namespace BurnLibrary.Manager
{
    public static class RecorderManager
    {
        /// <summary>
        /// Get a data-writer object bound to the recorder of a drive. The caller releases it.
        /// </summary>
        /// <param name="driveLetter"></param>
        /// <param name="burner"></param>
        /// <returns>0: Success
        /// others: Fail (DRIVE_LETTER_INVALID, RECORDER_NOT_FOUND or an HRESULT)</returns>
        public static int GetBurnerObject(string driveLetter, out MsftDiscFormat2Data burner)
        {
            LogWriter.IncreaseLogLevel();

            const string FUNCTION_NAME = "RecorderManager.GetBurnerObject";
            LogWriter.WriteLog(string.Format("***** {0} - Start *****",
                                             FUNCTION_NAME));
            LogWriter.WriteLog(string.Format("Recorder Drive: {0}",
                                             driveLetter));

            burner = null;
            MsftDiscRecorder2 recorder = null;
            try
            {
                int ret = FindRecorder(driveLetter, out recorder);
                if (ret != (int)ERROR_STATUS.SUCCESS)
                {
                    return ret;
                }

                burner = new MsftDiscFormat2DataClass();
                burner.Recorder = recorder;
                // From here the recorder lives as long as the burner that holds it.
                recorder = null;

                LogWriter.WriteLog("Success.");
                return (int)ERROR_STATUS.SUCCESS;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(FUNCTION_NAME, ex);
                ReleaseComObject(burner);
                burner = null;
                return Marshal.GetHRForException(ex);
            }
            finally
            {
                ReleaseComObject(recorder);
                LogWriter.WriteLog(string.Format("***** {0} - End *****",
                                                 FUNCTION_NAME));
                LogWriter.DecreaseLogLevel();
            }
        }

        /// <summary>
        /// Get the information of every recorder on this machine.
        /// </summary>
        /// <param name="recorderInfoList">Never null; empty on failure.</param>
        /// <returns>0: Success
        /// others: Fail</returns>
        public static int GetRecorderInfoList(out List<RecorderInfo> recorderInfoList)
        {
            LogWriter.IncreaseLogLevel();

            const string FUNCTION_NAME = "RecorderManager.GetRecorderInfoList";
            LogWriter.WriteLog(string.Format("***** {0} - Start *****",
                                             FUNCTION_NAME));

            recorderInfoList = new List<RecorderInfo>();
            MsftDiscMaster2 discMaster = null;
            try
            {
                discMaster = new MsftDiscMaster2();
                for (int i = 0; i < discMaster.Count; i++)
                {
                    MsftDiscRecorder2 recorder = new MsftDiscRecorder2();
                    try
                    {
                        recorder.InitializeDiscRecorder(discMaster[i]);

                        // A recorder without a mounted volume has no drive letter.
                        string driveLetter = recorder.VolumePathNames.Length > 0 ? (string)recorder.VolumePathNames.GetValue(0) : "";
                        RecorderInfo recorderInfo = new RecorderInfo(driveLetter,
                                                                     recorder.ActiveDiscRecorder,
                                                                     recorder.VendorId,
                                                                     recorder.ProductId);
                        foreach (object profile in recorder.SupportedProfiles)
                        {
                            recorderInfo.AddSupportedMediaType((PROFILE_TYPE)Convert.ToInt32(profile));
                        }
                        recorderInfoList.Add(recorderInfo);

                        LogWriter.WriteLog(string.Format("Recorder: {0} {1} {2} ({3})",
                                                         recorderInfo.DriveLetter,
                                                         recorderInfo.Vendor,
                                                         recorderInfo.ProductID,
                                                         recorderInfo.UniqueID));
                    }
                    finally
                    {
                        ReleaseComObject(recorder);
                    }
                }

                LogWriter.WriteLog("Success.");
                return (int)ERROR_STATUS.SUCCESS;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(FUNCTION_NAME, ex);
                recorderInfoList.Clear();
                return Marshal.GetHRForException(ex);
            }
            finally
            {
                ReleaseComObject(discMaster);
                LogWriter.WriteLog(string.Format("***** {0} - End *****",
                                                 FUNCTION_NAME));
                LogWriter.DecreaseLogLevel();
            }
        }

        /// <summary>
        /// Whether a drive is a recorder on this machine. A valid letter with no recorder gives
        /// 0 and false.
        /// </summary>
        /// <param name="driveLetter"></param>
        /// <param name="isRecorderAvailable"></param>
        /// <returns>0: Success
        /// others: Fail</returns>
        public static int IsRecorderAvailable(string driveLetter, out bool isRecorderAvailable)
        {
            LogWriter.IncreaseLogLevel();

            const string FUNCTION_NAME = "RecorderManager.IsRecorderAvailable";
            LogWriter.WriteLog(string.Format("***** {0} - Start *****",
                                             FUNCTION_NAME));
            LogWriter.WriteLog(string.Format("Recorder Drive: {0}",
                                             driveLetter));

            isRecorderAvailable = false;
            MsftDiscRecorder2 recorder = null;
            try
            {
                int ret = FindRecorder(driveLetter, out recorder);
                if (ret == (int)ERROR_STATUS.RECORDER_NOT_FOUND)
                {
                    LogWriter.WriteLog("Recorder is not available.");
                    return (int)ERROR_STATUS.SUCCESS;
                }
                if (ret != (int)ERROR_STATUS.SUCCESS)
                {
                    return ret;
                }

                isRecorderAvailable = true;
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
                ReleaseComObject(recorder);
                LogWriter.WriteLog(string.Format("***** {0} - End *****",
                                                 FUNCTION_NAME));
                LogWriter.DecreaseLogLevel();
            }
        }

        /// <summary>
        /// Whether a disc is in the recorder of a drive.
        /// </summary>
        /// <param name="driveLetter"></param>
        /// <param name="isDiscInserted"></param>
        /// <returns>0: Success
        /// others: Fail (DRIVE_LETTER_INVALID, RECORDER_NOT_FOUND or an HRESULT)</returns>
        public static int IsDiscInserted(string driveLetter, out bool isDiscInserted)
        {
            LogWriter.IncreaseLogLevel();

            const string FUNCTION_NAME = "RecorderManager.IsDiscInserted";
            LogWriter.WriteLog(string.Format("***** {0} - Start *****",
                                             FUNCTION_NAME));
            LogWriter.WriteLog(string.Format("Recorder Drive: {0}",
                                             driveLetter));

            isDiscInserted = false;
            MsftDiscFormat2Data burner = null;
            try
            {
                int ret = GetBurnerObject(driveLetter, out burner);
                if (ret != (int)ERROR_STATUS.SUCCESS)
                {
                    return ret;
                }

                // With no disc the drive reports no physical media type.
                isDiscInserted = burner.CurrentPhysicalMediaType != IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_UNKNOWN;
                LogWriter.WriteLog(string.Format("Disc inserted: {0}",
                                                 isDiscInserted));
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
                ReleaseComObject(burner);
                LogWriter.WriteLog(string.Format("***** {0} - End *****",
                                                 FUNCTION_NAME));
                LogWriter.DecreaseLogLevel();
            }
        }

        /// <summary>
        /// Fully releases an object only when it is a COM object; null and managed objects are
        /// left alone.
        /// </summary>
        internal static void ReleaseComObject(object comObject)
        {
            if (comObject != null && Marshal.IsComObject(comObject))
            {
                Marshal.FinalReleaseComObject(comObject);
            }
        }

        /// <summary>
        /// Opens the recorder whose volume is the given drive.
        /// </summary>
        private static int FindRecorder(string driveLetter, out MsftDiscRecorder2 recorder)
        {
            LogWriter.IncreaseLogLevel();

            const string FUNCTION_NAME = "RecorderManager.FindRecorder";
            LogWriter.WriteLog(string.Format("***** {0} - Start *****",
                                             FUNCTION_NAME));

            recorder = null;
            MsftDiscMaster2 discMaster = null;
            try
            {
                if (RecorderInfo.IsDriveLetterValid(ref driveLetter) == false)
                {
                    LogWriter.WriteLog(string.Format("Error: Drive letter is invalid. ({0})",
                                                     driveLetter));
                    return (int)ERROR_STATUS.DRIVE_LETTER_INVALID;
                }

                discMaster = new MsftDiscMaster2();
                for (int i = 0; i < discMaster.Count; i++)
                {
                    MsftDiscRecorder2 candidate = new MsftDiscRecorder2();
                    try
                    {
                        candidate.InitializeDiscRecorder(discMaster[i]);
                        foreach (object volumePath in candidate.VolumePathNames)
                        {
                            if (string.Equals((string)volumePath, driveLetter, StringComparison.OrdinalIgnoreCase))
                            {
                                // Handed to the caller, so not released below.
                                recorder = candidate;
                                candidate = null;
                                LogWriter.WriteLog(string.Format("Recorder ID: {0}",
                                                                 recorder.ActiveDiscRecorder));
                                LogWriter.WriteLog("Success.");
                                return (int)ERROR_STATUS.SUCCESS;
                            }
                        }
                    }
                    finally
                    {
                        ReleaseComObject(candidate);
                    }
                }

                LogWriter.WriteLog(string.Format("Error: No recorder on {0}",
                                                 driveLetter));
                return (int)ERROR_STATUS.RECORDER_NOT_FOUND;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(FUNCTION_NAME, ex);
                return Marshal.GetHRForException(ex);
            }
            finally
            {
                ReleaseComObject(discMaster);
                LogWriter.WriteLog(string.Format("***** {0} - End *****",
                                                 FUNCTION_NAME));
                LogWriter.DecreaseLogLevel();
            }
        }
    }
}
