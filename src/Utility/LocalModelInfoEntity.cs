namespace RenreVia.Utility
{
    /// <summary>
    /// The outcome of a local conversion: code 0 and the zip's relative path and size, or the
    /// failure code alone.
    /// </summary>
    public class LocalModelInfoEntity
    {
        public int code { get; set; }

        /// <summary>
        /// The zip's path relative to the local base path.
        /// </summary>
        public string zipModelFilePath { get; set; }

        public long zipModelFileSize { get; set; }
    }
}
