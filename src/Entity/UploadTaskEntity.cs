using System.IO;

namespace RenreVia.Entity
{
    /// <summary>
    /// One model upload task registered for this client.
    /// </summary>
    public class UploadTaskEntity
    {
        public const int BLOCK_UPLOAD_TYPE = 11;

        public string taskId { get; set; }
        public int uploadType { get; set; }

        /// <summary>
        /// The zip's path relative to the local base path.
        /// </summary>
        public string zipModelFilePath { get; set; }

        /// <summary>
        /// The zip's number of 3 MiB blocks.
        /// </summary>
        public int countTotal { get; set; }
        public int countSuccess { get; set; }
        public bool sourceFileUploaded { get; set; }

        public bool ReadIsUploadType11()
        {
            return uploadType == BLOCK_UPLOAD_TYPE;
        }

        public bool ReadUploadCompletedExcludeSourceFile()
        {
            return countTotal > 0 && countSuccess >= countTotal;
        }

        public bool ReadUploadCompleted()
        {
            return ReadUploadCompletedExcludeSourceFile() && sourceFileUploaded;
        }

        public string ReadZipModelFileFullPath(string basePath)
        {
            return Path.Combine(basePath, zipModelFilePath);
        }

        public string ReadZipModelFileName(string basePath)
        {
            return Path.GetFileName(ReadZipModelFileFullPath(basePath));
        }
    }
}
