/*
 * Builds the program's data, cache and font folder paths on each read; none of these properties
 * creates a folder.
 */
using System;
using System.IO;

namespace RenreVia.Utility
{
    /// <summary>
    /// The program's folders under CommonApplicationData.
    /// </summary>
    public class DriverUtil
    {
        /// <summary>
        /// Internal, so code outside this assembly reaches only the Cache and Fonts paths built
        /// from it.
        /// </summary>
        internal static string PragramData_RenreVia
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "RenreVia"); }
        }

        public static string PragramData_RenreVia_Cache
        {
            get { return Path.Combine(PragramData_RenreVia, "Cache"); }
        }

        public static string PragramData_RenreVia_BimEngineDwg_CLI_Fonts
        {
            get { return Path.Combine(PragramData_RenreVia, "BimEngineDwg_CLI", "Fonts"); }
        }
    }
}
