/*
 * Wraps the IMAPI2 data writer so that a prepared image stream can be written to a disc while
 * progress is reported through a BackgroundWorker. The constructor configures the recorder, client
 * name, media closing, write speed and verification level on a COM object created together with
 * this instance. WriteDisc subscribes to the writer's Update event and blocks inside Write, and
 * each event is turned into a percentage with a BurnStatus passed to the worker. Dispose removes
 * the handler, fully releases the COM object and disposes the worker, so this object owns both the
 * worker and the stream it is given.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices.ComTypes;
using BurnLibrary.Info;
using BurnLibrary.LogManager;
using Storage.Interop.IMAPIv2;

namespace BurnLibrary.Worker
{
    class DiscFormat2Data : IDisposable
    {
        #region data:

        /// <summary>
        /// Owned by this object after construction: Dispose disposes it.
        /// </summary>
        private BackgroundWorker _worker = null;

        /// <summary>
        /// The IMAPI2 writer is created when this object is constructed and is fully released in
        /// Dispose.
        /// </summary>
        private MsftDiscFormat2Data _burner = new MsftDiscFormat2DataClass();

        #endregion

        #region function:

        /// <summary>
        /// Initial burner sturcture
        /// </summary>
        /// <param name="worker"></param>
        /// <param name="recorder"></param>
        /// <param name="clientName"></param>
        /// <param name="finalizeDisc"></param>
        /// <param name="writeSpeed"></param>
        /// <param name="rotationTypeIsPureCAV"></param>
        /// <param name="verificationLevel"></param>
        public DiscFormat2Data(BackgroundWorker worker,
                               MsftDiscRecorder2 recorder,
                               string clientName,
                               bool finalizeDisc,
                               int writeSpeed,
                               bool rotationTypeIsPureCAV,
                               BurnVerificationLevel verificationLevel)
        {
            const string FUNCTION_NAME = "DiscFormat2Data.DiscFormat2Data";
            // A failing setting is logged and thrown on, so no writer is built that would burn with
            // only some settings applied.
            try
            {
                _worker = worker;
                _burner.Recorder = recorder;
                _burner.ClientName = clientName;
                _burner.ForceMediaToBeClosed = finalizeDisc;
                // The speed and the pure-CAV rotation flag are handed to the drive together in a
                // single call.
                _burner.SetWriteSpeed(writeSpeed, rotationTypeIsPureCAV);
                _burner.BurnVerificationLevel = verificationLevel;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(FUNCTION_NAME, ex);
                throw;
            }
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~DiscFormat2Data()
        {
            // Calls the same cleanup as Dispose when the object is collected without being
            // disposed.
            Dispose();
        }

        /// <summary>
        /// Release DiscFormat2Data object
        /// </summary>
        public void Dispose()
        {
            const string FUNCTION_NAME = "DiscFormat2Data.Dispose";
            try
            {
                if (_burner != null)
                {
                    // Removes the handler that WriteDisc added before the COM object is released.
                    _burner.Update -= new IMAPIEventHandlerDelegate<IDiscFormat2Data, IDiscFormat2DataEventArgs>(_discFormat2Data_Update);
                    System.Runtime.InteropServices.Marshal.FinalReleaseComObject(_burner);
                    _burner = null;
                }
                if (_worker != null)
                {
                    _worker.Dispose();
                    _worker = null;
                }

                // Once cleanup has run, the finalizer is skipped.
                GC.SuppressFinalize(this);
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(FUNCTION_NAME, ex);
            }
        }

        /// <summary>
        /// Start burning action...
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        public int WriteDisc(IStream stream)
        {
            const string FUNCTION_NAME = "DiscFormat2Data.WriteDisc";
            LogWriter.WriteLog(string.Format("***** {0} - Start *****",
                                             FUNCTION_NAME));
            try
            {
                // Subscribed before Write because Write blocks until the burn ends, and the
                // progress events arrive during that call.
                _burner.Update += new IMAPIEventHandlerDelegate<IDiscFormat2Data, IDiscFormat2DataEventArgs>(_discFormat2Data_Update);
                _burner.Write(stream);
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
                // The stream is always fully released, on success and on failure, so the caller
                // must not use it after WriteDisc returns.
                if (stream != null)
                {
                    System.Runtime.InteropServices.Marshal.FinalReleaseComObject(stream);
                    stream = null;
                }
                LogWriter.WriteLog(string.Format("***** {0} - End *****",
                                                 FUNCTION_NAME));
            }
        }

        /// <summary>
        /// Converts a writer progress event into a percentage and a BurnStatus and passes both to
        /// the worker.
        /// </summary>
        private void _discFormat2Data_Update(IDiscFormat2Data sender, IDiscFormat2DataEventArgs progress)
        {
            const string FUNCTION_NAME = "DiscFormat2Data._discFormat2Data_Update";
            BurnStatus dataProgress = null;
            try
            {
                // ReportProgress throws when the worker was not set up to report progress, so such
                // events are ignored.
                if (_worker.WorkerReportsProgress == false)
                {
                    return;
                }

                // Prevents a division by zero in the percentage when the writer has not yet
                // reported a sector count.
                if (progress.SectorCount <= 0)
                {
                    return;
                }

                dataProgress = new BurnStatus();
                dataProgress.task = BURN_MEDIA_TASK.WRITING;
                dataProgress.currentAction = (BURN_ACTION)progress.CurrentAction;

                int iProgress = 0;
                // Only the WritingData action gets a real percentage; every other action is
                // reported as 0 along with its action code.
                if (dataProgress.currentAction == BURN_ACTION.WritingData)
                {
                    // For example, StartLba 0 and LastWrittenLba 499 give 500 sectors; with a
                    // SectorCount of 1000 that is 500 * 100 / 1000 = 50 percent.
                    long sectorsWritten = progress.LastWrittenLba - progress.StartLba + 1;
                    // Negative only when the last written LBA lies more than one before the start,
                    // and such an event is not reported.
                    if (sectorsWritten < 0)
                    {
                        return;
                    }
                    iProgress = (int)(sectorsWritten * 100 / progress.SectorCount);
                }
                _worker.ReportProgress(iProgress, dataProgress);      
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(FUNCTION_NAME, ex);
            }
        }

        #endregion
    }
}
