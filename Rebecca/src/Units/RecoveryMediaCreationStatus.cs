/*
 * Holds a snapshot of a recovery media creation run: the media type, the total media count, the
 * last completed piece and the time the snapshot was made. Only the two constructors assign these
 * properties, so a changed status means a new instance.
 */
using System;
using System.Runtime.Serialization;
using System.Windows;

namespace Rebecca.Units
{
    [Serializable]
    public class RecoveryMediaCreationStatus
    {

        public RecoveryMediaRequirement.MEDIA_TYPE _mediaType { get; private set; }
        public int _totalMediaCount { get; private set; }
        public int _lastCompletePiece { get; private set; }
        public DateTime _lastCreateTime { get; private set; }


        public RecoveryMediaCreationStatus(RecoveryMediaRequirement.MEDIA_TYPE mediaType, int totalMediaCount, int lastCompletePiece)
        {
            _mediaType = mediaType;
            _totalMediaCount = totalMediaCount;
            _lastCompletePiece = lastCompletePiece;

            // The time is taken from the local clock at construction, not passed in.
            _lastCreateTime = DateTime.Now;
        }




        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            info.AddValue("_mediaType", _mediaType);
            info.AddValue("_totalMediaCount", _totalMediaCount);
            info.AddValue("_lastCompletePiece", _lastCompletePiece);
            info.AddValue("_lastCreateTime", _lastCreateTime);

        }
        /// <summary>
        /// Reads the same four names that GetObjectData writes, so a name changed in one must
        /// change in the other. The media type is read as an int and cast back to the enum.
        /// </summary>
        public RecoveryMediaCreationStatus(SerializationInfo info, StreamingContext ctxt)
        {
            _mediaType = (RecoveryMediaRequirement.MEDIA_TYPE)info.GetValue("_mediaType", typeof(int));
            _totalMediaCount = (int)info.GetValue("_totalMediaCount", typeof(int));
            _lastCompletePiece = (int)info.GetValue("_lastCompletePiece", typeof(int));

            _lastCreateTime = (DateTime)info.GetValue("_lastCreateTime", typeof(DateTime));
        }

    }

}
