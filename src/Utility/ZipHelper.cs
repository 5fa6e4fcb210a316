using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace RenreVia.Utility
{
    public class ZipHelper
    {
        /// <summary>
        /// Zips the folder's contents, with entry names relative to the folder.
        /// </summary>
        public static void ZipFileDirectory(string directory, string zipPath)
        {
            ZipFile.CreateFromDirectory(directory, zipPath, CompressionLevel.Optimal, false);
        }

        /// <summary>
        /// Whether the zip holds an entry of that file name, in that folder of it or anywhere when
        /// folder is null, reading entry names in the given encoding. False when the zip is
        /// missing.
        /// </summary>
        public static bool hasModelSdb(string zipPath, string folder, string fileName, string encodingName)
        {
            if (!File.Exists(zipPath)) return false;
            using (var zip = ZipFile.Open(zipPath, ZipArchiveMode.Read, Encoding.GetEncoding(encodingName)))
            {
                return zip.Entries.Any(e => folder == null ? e.Name == fileName : e.FullName == folder.TrimEnd('/') + "/" + fileName);
            }
        }
    }
}
