/*
 * Shows a file on disk as the COM IStream that IMAPI2's file-system image reads a file's data
 * from. It is a managed object, so COM reaches it through the runtime's wrapper and the burn call
 * closes it with Dispose rather than a COM release. Only reading, seeking and the size are served;
 * IMAPI2 never writes to a file's data stream.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using STATSTG = System.Runtime.InteropServices.ComTypes.STATSTG;

namespace BurnLibrary.Worker
{
    class FileComStream : IStream, IDisposable
    {
        /// <summary>
        /// Opened for reading when this object is made; other readers may open the file too.
        /// </summary>
        private FileStream _file = null;

        /// <summary>
        /// Open a file for reading
        /// </summary>
        /// <param name="path"></param>
        public FileComStream(string path)
        {
            _file = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
        }

        /// <summary>
        /// Close the file
        /// </summary>
        public void Dispose()
        {
            if (_file != null)
            {
                _file.Dispose();
                _file = null;
            }
        }

        public void Read(byte[] pv, int cb, IntPtr pcbRead)
        {
            // Fills the buffer as far as the file allows, as a COM stream read does.
            int total = 0;
            int count;
            while (total < cb && (count = _file.Read(pv, total, cb - total)) > 0)
            {
                total += count;
            }
            if (pcbRead != IntPtr.Zero)
            {
                Marshal.WriteInt32(pcbRead, total);
            }
        }

        public void Seek(long dlibMove, int dwOrigin, IntPtr plibNewPosition)
        {
            // STREAM_SEEK_SET, _CUR and _END have the values of SeekOrigin's members.
            long position = _file.Seek(dlibMove, (SeekOrigin)dwOrigin);
            if (plibNewPosition != IntPtr.Zero)
            {
                Marshal.WriteInt64(plibNewPosition, position);
            }
        }

        public void Stat(out STATSTG pstatstg, int grfStatFlag)
        {
            // type 2 is STGTY_STREAM; the size is what the image needs.
            pstatstg = new STATSTG { type = 2, cbSize = _file.Length };
        }

        public void Commit(int grfCommitFlags) { }
        public void Write(byte[] pv, int cb, IntPtr pcbWritten) { throw new NotSupportedException(); }
        public void SetSize(long libNewSize) { throw new NotSupportedException(); }
        public void CopyTo(IStream pstm, long cb, IntPtr pcbRead, IntPtr pcbWritten) { throw new NotSupportedException(); }
        public void Revert() { throw new NotSupportedException(); }
        public void LockRegion(long libOffset, long cb, int dwLockType) { throw new NotSupportedException(); }
        public void UnlockRegion(long libOffset, long cb, int dwLockType) { throw new NotSupportedException(); }
        public void Clone(out IStream ppstm) { throw new NotSupportedException(); }
    }
}
