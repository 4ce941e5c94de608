/*
 * Example of BurnLibrary: lists the machine's optical recorders with the media each can write and
 * rewrite and, for a drive given on the command line, whether a disc is in it. Usage:
 *   ListRecorders.exe [DRIVE]
 * Away from Windows, IMAPI2_STUB_DIR names the folder that describes the stand-in recorders (see
 * stubs/IMAPI2/StubSetting.cs; drives/ beside this file is a sample). Exits with 0, or 1 after
 * printing the error code of the call that failed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BurnLibrary;
using BurnLibrary.Info;
using BurnLibrary.Manager;

namespace ListRecorders
{
    class Program
    {
        static int Main(string[] args)
        {
            List<RecorderInfo> recorders;
            int ret = RecorderManager.GetRecorderInfoList(out recorders);
            if (ret != (int)ERROR_STATUS.SUCCESS)
            {
                return Fail("GetRecorderInfoList", ret);
            }

            Console.WriteLine("{0} recorder(s)", recorders.Count);
            foreach (RecorderInfo recorder in recorders)
            {
                List<PROFILE_TYPE> writable;
                List<PROFILE_TYPE> rewritable;
                recorder.GetSupportedWritableMediaTypeList(out writable);
                recorder.GetSupportedReWritableMediaTypeList(out rewritable);
                Console.WriteLine("{0} {1} {2} ({3})", recorder.DriveLetter, recorder.Vendor, recorder.ProductID, recorder.UniqueID);
                Console.WriteLine("  writes:   {0}", string.Join(", ", writable.Select(Name)));
                Console.WriteLine("  rewrites: {0}", string.Join(", ", rewritable.Select(Name)));
            }

            if (args.Length > 0)
            {
                bool isDiscInserted;
                ret = RecorderManager.IsDiscInserted(args[0], out isDiscInserted);
                if (ret != (int)ERROR_STATUS.SUCCESS)
                {
                    return Fail("IsDiscInserted", ret);
                }
                Console.WriteLine("{0} disc inserted: {1}", args[0], isDiscInserted ? "yes" : "no");
            }
            return 0;
        }

        /// <summary>
        /// PROFILE_TYPE has two names for some values; the one declared first is shown.
        /// </summary>
        static string Name(PROFILE_TYPE profile)
        {
            return typeof(PROFILE_TYPE).GetFields(BindingFlags.Public | BindingFlags.Static)
                                       .First(f => (PROFILE_TYPE)f.GetValue(null) == profile).Name;
        }

        static int Fail(string call, int code)
        {
            Console.WriteLine("{0} failed: 0x{1:X8}", call, code);
            return 1;
        }
    }
}
