/*
 * Size units of the program: 1 MB = 1024 * 1024 bytes, 1 GB = 1024 MB (as the dat files' SizeMB
 * and the media capacities in MB count them). A byte count is turned into MB or GB rounded up,
 * since the callers compare it with what a medium must hold ("00 GB or larger").
 */
using System;

namespace Rebecca
{
    static class UnitConvert
    {
        private const long BytesPerMB = 1024L * 1024L;
        private const long BytesPerGB = 1024L * BytesPerMB;

        /// <summary>
        /// Bytes in sizeInMB megabytes.
        /// </summary>
        public static long MBToByte(long sizeInMB)
        {
            return sizeInMB * BytesPerMB;
        }

        /// <summary>
        /// sizeInByte in megabytes, rounded up.
        /// </summary>
        public static long ByteToMB(long sizeInByte)
        {
            return (long)Math.Ceiling((double)sizeInByte / BytesPerMB);
        }

        /// <summary>
        /// sizeInByte in gigabytes, rounded up.
        /// </summary>
        public static long ByteToGB(long sizeInByte)
        {
            return (long)Math.Ceiling((double)sizeInByte / BytesPerGB);
        }
    }
}
