using System;
using System.IO;

namespace RenreVia.Tests
{
    internal static class TestFolder
    {
        /// <summary>
        /// A new empty folder under the temporary path.
        /// </summary>
        public static string New()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
