/*
 * Stands in for IMAPI2's file-system image (MsftFileSystemImage, its root FsiDirectoryItem and
 * IFileSystemImageResult): folders and files are gathered into a DiscUtils CDBuilder and built
 * into an ISO 9660 + Joliet image, handed out as a COM IStream.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using DiscUtils.Iso9660;

namespace Storage.Interop.IMAPIv2
{
    /// <summary>
    /// Stands in for MsftFileSystemImage.
    /// </summary>
    public class MsftFileSystemImage
    {
        private const int BLOCK_SIZE = 2048;
        private readonly CDBuilder _builder = new CDBuilder { UseJoliet = true };
        private int _freeMediaBlocks = 0;

        public MsftFileSystemImage()
        {
            Root = new FsiDirectoryItem(_builder);
        }

        public FsiDirectoryItem Root { get; private set; }

        public string VolumeName
        {
            get { return _builder.VolumeIdentifier; }
            set { _builder.VolumeIdentifier = value; }
        }

        /// <summary>
        /// Sizes the image for the disc in the recorder: the result may not exceed its sectors.
        /// </summary>
        public void ChooseImageDefaults(MsftDiscRecorder2 discRecorder)
        {
            _freeMediaBlocks = discRecorder.Drive.GetNumber("Sectors");
        }

        public IFileSystemImageResult CreateResultImage()
        {
            Stream image = _builder.Build();
            long blocks = (image.Length + BLOCK_SIZE - 1) / BLOCK_SIZE;
            if (_freeMediaBlocks > 0 && blocks > _freeMediaBlocks)
            {
                throw new COMException(string.Format("The image needs {0} blocks, the disc has {1}.", blocks, _freeMediaBlocks),
                                       unchecked((int)0x80004005));
            }
            return new Result { ImageStream = new StreamAsComStream(image) };
        }

        private class Result : IFileSystemImageResult
        {
            public IStream ImageStream { get; set; }
        }
    }

    /// <summary>
    /// Stands in for IFileSystemImageResult.
    /// </summary>
    public interface IFileSystemImageResult
    {
        IStream ImageStream { get; }
    }

    /// <summary>
    /// Stands in for FsiDirectoryItem, the image's root folder; paths are relative to it, with
    /// "\" between names.
    /// </summary>
    public class FsiDirectoryItem
    {
        private readonly CDBuilder _builder;

        internal FsiDirectoryItem(CDBuilder builder)
        {
            _builder = builder;
        }

        public void AddDirectory(string path)
        {
            _builder.AddDirectory(path);
        }

        /// <summary>
        /// Adds a file whose data is read from the stream when the image is read.
        /// </summary>
        public void AddFile(string path, IStream fileData)
        {
            _builder.AddFile(path, new ComStreamReader(fileData));
        }
    }
}
