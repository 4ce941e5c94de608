/*
 * Records an optical recorder's identity and the disc profiles it supports, sorting each added
 * profile into an all-media list and, using DiscInfo's classification, into writable and
 * rewritable lists. Callers get those lists only as fresh copies. The same class checks
 * drive-letter strings and rewrites valid ones in place to the "X:\" form. Errors in adding
 * profiles and checking letters are thrown inside a try, passed to LogWriter and swallowed, so
 * callers see only a false return or an unchanged list. A separate class holds a burn job's status
 * message, task and current action.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BurnLibrary.LogManager;

namespace BurnLibrary.Info
{
    /// <summary>
    /// Identity fields are set once in the constructor, while the three media lists grow only
    /// through AddSupportedMediaType.
    /// </summary>
    public class RecorderInfo
    {
        /// <summary>
        /// Every profile ever accepted; the writable and rewritable lists hold only profiles that
        /// were first added here.
        /// </summary>
        private List<PROFILE_TYPE> _SupportedMediaTypeList = new List<PROFILE_TYPE>();
        private List<PROFILE_TYPE> _SupportedWritableMediaTypeList = new List<PROFILE_TYPE>();
        private List<PROFILE_TYPE> _SupportedReWritableMediaTypeList = new List<PROFILE_TYPE>();

        #region Property

        /// <summary>
        /// The root part of the optical drive.
        /// Ex: "D:\"
        /// </summary>
        public string DriveLetter { get; private set; }

        /// <summary>
        /// Unique ID on this optical drive.
        /// </summary>
        public string UniqueID { get; private set; }

        /// <summary>
        /// Vendor name of this optical drive.
        /// </summary>
        public string Vendor { get; private set; }

        /// <summary>
        /// Product ID of this optical drive.
        /// </summary>
        public string ProductID { get; private set; }

        #endregion Property

        #region Constructor

        /// <summary>
        /// Stores the arguments as given, with no checks; the drive letter is not passed through
        /// IsDriveLetterValid here.
        /// </summary>
        public RecorderInfo(string driveLetter,
                            string uniqueID,
                            string vendor,
                            string productID)
        {
            this.DriveLetter = driveLetter;
            this.UniqueID = uniqueID;
            this.Vendor = vendor;
            this.ProductID = productID;
        }

        #endregion Constructor

        #region Supported Media Type Management

        /// <summary>
        /// A profile already in the list makes the method throw, log and return without changing
        /// any list. The caller gets no exception or return value, so a rejected add is visible
        /// only in the log.
        /// </summary>
        public void AddSupportedMediaType(PROFILE_TYPE mediaType)
        {
            string MethodName = "RecorderInfo.AddSupportedMediaType";

            try
            {
                if (_SupportedMediaTypeList.Contains(mediaType))
                {
                    throw new NotSupportedException(
                        string.Format("Media type has existed in the media type list.\r\n" +
                                      "(Media type: {0})", mediaType));
                }

                // Added before the writable and rewritable checks, so a later throw in this method
                // leaves the profile in this list only.
                _SupportedMediaTypeList.Add(mediaType);

                // A profile can pass both checks and then goes into both sub-lists.
                if (DiscInfo.IsWritableMedia(mediaType))
                {
                    if (_SupportedWritableMediaTypeList.Contains(mediaType))
                    {
                        throw new NotSupportedException(
                            string.Format("Media type has existed in the writable media type list.\r\n" +
                                          "(Media type: {0})", mediaType));
                    }

                    _SupportedWritableMediaTypeList.Add(mediaType);
                }
                if (DiscInfo.IsReWritableMedia(mediaType))
                {
                    if (_SupportedReWritableMediaTypeList.Contains(mediaType))
                    {
                        throw new NotSupportedException(
                            string.Format("Media type has existed in the re-writable media type list.\r\n" +
                                          "(Media type: {0})", mediaType));
                    }

                    _SupportedReWritableMediaTypeList.Add(mediaType);
                }
            }
            catch (Exception exp)
            {
                LogWriter.WriteLog(MethodName, exp);
            }
        }
        /// <summary>
        /// Hands back a new list filled from the stored one, so changes the caller makes to it do
        /// not reach this object.
        /// </summary>
        public void GetSupportedMediaTypeList(out List<PROFILE_TYPE> mediaTypeList)
        {
            mediaTypeList = new List<PROFILE_TYPE>();
            mediaTypeList.AddRange(_SupportedMediaTypeList);
        }
        public void GetSupportedWritableMediaTypeList(out List<PROFILE_TYPE> mediaTypeList)
        {
            mediaTypeList = new List<PROFILE_TYPE>();
            mediaTypeList.AddRange(_SupportedWritableMediaTypeList);
        }
        public void GetSupportedReWritableMediaTypeList(out List<PROFILE_TYPE> mediaTypeList)
        {
            mediaTypeList = new List<PROFILE_TYPE>();
            mediaTypeList.AddRange(_SupportedReWritableMediaTypeList);
        }

        #endregion Supported Media Type Management

        #region Check
        /// <summary>
        /// Returns true and leaves the ref argument in "X:\" form, e.g. " d " becomes "d:\", "E:"
        /// becomes "E:\", and "F:\" stays as it is. Input that fails, including null (Trim then
        /// throws), is logged and gives false.
        /// </summary>
        public static bool IsDriveLetterValid(ref string driveLetter)
        {
            string MethodName = "RecorderInfo.IsDriveLetterValid";

            try
            {
                // Trim is assigned back before any check, so even rejected input comes back
                // without surrounding whitespace.
                driveLetter = driveLetter.Trim();

                if (string.IsNullOrEmpty(driveLetter))
                {
                    throw new NotSupportedException("Drive letter is null or empty.");
                }
                // Rejects anything longer than the full "X:\" form, e.g. "D:\x".
                if (driveLetter.Length > 3)
                {
                    throw new NotSupportedException("The length is over 3.");
                }
                if (!Char.IsLetter(driveLetter[0]))
                {
                    throw new NotSupportedException("The 1st character is not a letter.");
                }
                if (driveLetter.Length == 1)
                {
                    driveLetter += @":\";
                    return true;
                }
                if (driveLetter[1] != ':')
                {
                    throw new NotSupportedException("The 2nd character is not a colon.");
                }
                if (driveLetter.Length == 2)
                {
                    driveLetter += @"\";
                    return true;
                }
                if (driveLetter[2] != '\\')
                {
                    throw new NotSupportedException("The 3rd character is not a back-slash.");
                }
                return true;
            }
            catch (Exception exp)
            {
                LogWriter.WriteLog(MethodName, exp);
                return false;
            }
        }
        #endregion Check
    }

    /// <summary>
    /// Plain mutable record with public fields and no checks; every field starts at its default
    /// until a caller sets it.
    /// </summary>
    public class BurnStatus
    {
        public string statusMessage;
        public BURN_MEDIA_TASK task;
        public BURN_ACTION currentAction;
    }
}
