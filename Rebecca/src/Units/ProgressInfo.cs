/*
 * What a worker passes as the user state of ReportProgress: the stage of the media creation it is
 * in and the percentage of that stage. A worker that fails reports the percentage -1
 * (DiskManager.Worker_CreateActivePartition), which CreatingRecoveryMediaPage reads as HasError.
 */
namespace Rebecca.Units
{
    public class ProgressInfo
    {
        /// <summary>
        /// Progress of stage, starting at 0 percent.
        /// </summary>
        public ProgressInfo(PROGRESS_STAGE stage)
        {
            Stage = stage;
            Percentage = 0;
        }

        /// <summary>
        /// The stage the progress belongs to.
        /// </summary>
        public PROGRESS_STAGE Stage { get; private set; }

        /// <summary>
        /// Percentage of the stage (0 - 100); below 0 when the stage failed.
        /// </summary>
        public double Percentage { get; set; }

        /// <summary>
        /// The worker reported a failure (a negative percentage).
        /// </summary>
        public bool HasError
        {
            get { return Percentage < 0; }
        }
    }
}
