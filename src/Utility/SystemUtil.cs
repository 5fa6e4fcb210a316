using System;
using System.IO;

namespace RenreVia.Utility
{
    public class SystemUtil
    {
        /// <summary>
        /// CreatePropDb.exe beside the running program.
        /// </summary>
        public static string GetCreatePropDbToolsPath()
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CreatePropDb.exe");
        }
    }
}
