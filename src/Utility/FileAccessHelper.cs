using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace RenreVia.Utility
{
    public class FileAccessHelper
    {
        /// <summary>
        /// The file's size in bytes, 0 when it is missing.
        /// </summary>
        public static long GetFileSize(string path)
        {
            return File.Exists(path) ? new FileInfo(path).Length : 0;
        }

        /// <summary>
        /// The bytes of block index of the file, the last block being shorter.
        /// </summary>
        public static byte[] ReadFileByte(string path, long index, long blockSize)
        {
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                long offset = index * blockSize;
                var bytes = new byte[Math.Max(0, Math.Min(blockSize, stream.Length - offset))];
                stream.Seek(offset, SeekOrigin.Begin);
                int read = 0;
                while (read < bytes.Length)
                {
                    read += stream.Read(bytes, read, bytes.Length - read);
                }
                return bytes;
            }
        }

        /// <summary>
        /// 32 lowercase hex digits.
        /// </summary>
        public static string GetMd5HashFromByteArray(byte[] bytes)
        {
            using (var md5 = MD5.Create())
            {
                var sb = new StringBuilder();
                foreach (var b in md5.ComputeHash(bytes))
                {
                    sb.Append(b.ToString("x2"));
                }
                return sb.ToString();
            }
        }

        public static void CreateDirectory(string path)
        {
            Directory.CreateDirectory(path);
        }

        /// <summary>
        /// The files in the folder, null when the folder is missing.
        /// </summary>
        public static FileInfo[] FindSubFiles(string path)
        {
            return Directory.Exists(path) ? new DirectoryInfo(path).GetFiles() : null;
        }

        public static void CopyFile(string from, string to)
        {
            File.Copy(from, to, true);
        }

        public static void DeleteFile(string path)
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }

        /// <summary>
        /// The file name without its extension.
        /// </summary>
        public static string GetFileOralName(string path)
        {
            return Path.GetFileNameWithoutExtension(path);
        }
    }
}
