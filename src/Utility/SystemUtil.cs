using System.IO;
using System.Reflection;

namespace RenreVia.Utility
{
    public class SystemUtil
    {
        /// <summary>
        /// CreatePropDb.exe beside the running program.
        /// </summary>
        public static string GetCreatePropDbToolsPath()
        {
            return Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "CreatePropDb.exe");
        }
    }
}
