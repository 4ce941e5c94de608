/*
 * Stands in for IMAPI2's disc eraser (IDiscFormat2Erase, MsftDiscFormat2Erase and its class).
 * EraseMedia takes the drive file's EraseSeconds, raises Update about once a second with the
 * elapsed and estimated seconds, then empties the disc: the kept image is deleted, Blank=1 and
 * Closed=0.
 */
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace Storage.Interop.IMAPIv2
{
    /// <summary>
    /// Stands in for IDiscFormat2Erase.
    /// </summary>
    public interface IDiscFormat2Erase
    {
        MsftDiscRecorder2 Recorder { get; set; }
        string ClientName { get; set; }
        bool FullErase { get; set; }
        void EraseMedia();
    }

    /// <summary>
    /// Stands in for MsftDiscFormat2Erase, with its Update event.
    /// </summary>
    public interface MsftDiscFormat2Erase : IDiscFormat2Erase
    {
        event IMAPIEventHandlerDelegate<IDiscFormat2Erase, int, int> Update;
    }

    /// <summary>
    /// Stands in for MsftDiscFormat2EraseClass.
    /// </summary>
    public class MsftDiscFormat2EraseClass : MsftDiscFormat2Erase
    {
        public MsftDiscRecorder2 Recorder { get; set; }
        public string ClientName { get; set; }
        public bool FullErase { get; set; }

        public event IMAPIEventHandlerDelegate<IDiscFormat2Erase, int, int> Update;

        public void EraseMedia()
        {
            StubDrive drive = Recorder.Drive;
            if (drive.GetNumber("Disc") == 0)
            {
                throw new COMException("No disc in the drive.", unchecked((int)0x80004005));
            }

            int estimated = drive.GetNumber("EraseSeconds");
            Stopwatch clock = Stopwatch.StartNew();
            for (int elapsed = 0; elapsed < estimated; elapsed = (int)clock.Elapsed.TotalSeconds)
            {
                Update?.Invoke(this, elapsed, estimated);
                Thread.Sleep(1000 - (int)(clock.ElapsedMilliseconds % 1000));
            }
            Update?.Invoke(this, estimated, estimated);

            File.Delete(drive.ImagePath);
            drive.Set("Blank", "1");
            drive.Set("Closed", "0");
        }
    }
}
