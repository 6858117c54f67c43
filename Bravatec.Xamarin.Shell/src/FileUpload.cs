/*
 * Holds one file's data and settings for a chunked upload: name, extension, bytes, an upload id,
 * the current chunk index and the chunk size. It performs no transfer itself.
 */
using System.Collections.Generic;
using System;

namespace Bravatec.Xamarin.Shell
{
    public class FileUpload
    {
        private string _fileExtention = "jpg";
        /// <summary>
        /// Each instance gets a fresh GUID string as its default name, so uploads that never set
        /// FileName still get distinct names.
        /// </summary>
        private string _fileName = System.Guid.NewGuid().ToString();
        private List<byte> _bytesToUpload = new List<byte>();

        public string FileExtention
        {
            get { return _fileExtention; }
            set
            {
                _fileExtention = value;
            }
        }

        public string FileName
        {
            get { return _fileName; }
            set
            {
                _fileName = value;
            }
        }

        public List<byte> BytesToUpload
        {
            get { return _bytesToUpload; }
            set
            {
                _bytesToUpload = value;
            }
        }

        /// <summary>
        /// Computed from the list on each read, so it follows bytes added later. It throws if
        /// BytesToUpload has been set to null.
        /// </summary>
        public int TotalBytes
        {
            get { return BytesToUpload.Count; }
        }

        private int _uploadId;
        public int UploadId
        {
            get { return _uploadId; }
            set
            {
                _uploadId = value;
            }
        }

        private int _currentChunk;
        public int CurrentChunk
        {
            get { return _currentChunk; }
            set
            {
                _currentChunk = value;
            }
        }

        /// <summary>
        /// Default chunk size in bytes; callers can replace it per upload.
        /// </summary>
        private int _chunkSize = 46080;
        public int ChunkSize
        {
            get { return _chunkSize; }
            set
            {
                _chunkSize = value;
            }
        }
    }
}
