/*
 * Wraps the IMAPI2 erase object so that a rewritable disc can be blanked while progress is
 * reported through a BackgroundWorker. The constructor sets the recorder, client name and quick or
 * full erase mode on a COM object created together with this instance. EraseDisc subscribes to the
 * Update event and blocks inside EraseMedia, and each event becomes a time-based percentage.
 * Dispose removes the handler, fully releases the COM object and disposes the worker that was
 * passed in.
 */
using System;
using System.ComponentModel;
using BurnLibrary.LogManager;
using Storage.Interop.IMAPIv2;

namespace BurnLibrary.Worker
{
    public class DiscFormat2Erase : IDisposable
    {
        #region data:

        /// <summary>
        /// Owned by this object after construction: Dispose disposes it.
        /// </summary>
        private  BackgroundWorker _worker = null;

        private MsftDiscFormat2Erase _eraser = new MsftDiscFormat2EraseClass();

        #endregion

        #region function:

        /// <summary>
        /// Initial eraser sturcture
        /// </summary>
        /// <param name="worker"></param>
        /// <param name="recorder"></param>
        /// <param name="clientName"></param>
        /// <param name="fullErase"></param>
        public DiscFormat2Erase(BackgroundWorker worker, MsftDiscRecorder2 recorder, string clientName, bool fullErase)
        {
            const string FUNCTION_NAME = "DiscFormat2Erase.DiscFormat2Erase";
            try
            {
                _worker = worker;
                _eraser.Recorder = recorder;
                _eraser.ClientName = clientName;
                // Chooses between a full erase and a quick erase of the media.
                _eraser.FullErase = fullErase;
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(FUNCTION_NAME, ex);
            }
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~DiscFormat2Erase()
        {
            Dispose();
        }

        /// <summary>
        /// Release DiscFormat2Erase object
        /// </summary>
        public void Dispose()
        {
            const string FUNCTION_NAME = "DiscFormat2Erase.Dispose";
            try
            {
                // Removes the handler added in EraseDisc before the COM object is released.
                _eraser.Update -= new IMAPIEventHandlerDelegate<IDiscFormat2Erase, int, int>(_eraser_Update);

                if (_eraser != null) 
                {
                    System.Runtime.InteropServices.Marshal.FinalReleaseComObject(_eraser);
                    _eraser = null;
                }
                if (_worker != null)
                {
                    _worker.Dispose();
                    _worker = null;
                }

                GC.SuppressFinalize(this);
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(FUNCTION_NAME, ex);
            }
        }

        /// <summary>
        /// Start erase action...
        /// </summary>
        /// <returns></returns>
        public int EraseDisc()
        {
            const string FUNCTION_NAME = "DiscFormat2Erase.EraseDisc";
            LogWriter.WriteLog(string.Format("***** {0} - Start *****",
                                             FUNCTION_NAME));
            try
            {
                // Subscribed before EraseMedia because that call blocks until erasing finishes and
                // raises Update while it runs.
                _eraser.Update += new IMAPIEventHandlerDelegate<IDiscFormat2Erase, int, int>(_eraser_Update);
                _eraser.EraseMedia();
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
            }
        }

        /// <summary>
        /// Progress for an erase is based on time, not sectors: elapsed seconds against the drive's
        /// estimated total.
        /// </summary>
        private void _eraser_Update(IDiscFormat2Erase sender, int elapsedSeconds, int estimatedTotalSeconds)
        {
            const string FUNCTION_NAME = "DiscFormat2Erase._eraser_Update";
            try
            {
                if (_worker.WorkerReportsProgress == false)
                {
                    return;
                }

                // Skips events that arrive before the drive has an estimate, which also prevents a
                // division by zero.
                if (estimatedTotalSeconds <= 0)
                {
                    return;
                }

                // Integer division truncates: for example, 30 of 120 seconds gives 25, and 59 of
                // 120 gives 49.
                int iProgress = elapsedSeconds * 100 / estimatedTotalSeconds;
                // Only the percentage is sent, with no user state, unlike the data writer, which
                // also passes a BurnStatus.
                _worker.ReportProgress(iProgress);
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog(FUNCTION_NAME, ex);
            }
        }

        #endregion
    }
}
