/*
 * Reads one install path from the local-machine registry through a shared single instance.
 */
using Microsoft.Win32;

namespace RenreVia.Service
{
    public class InstallService
    {
        public static readonly InstallService Instance = new InstallService();

        /// <summary>
        /// Value RunPath of HKLM\SOFTWARE\RenreVia, "" when absent.
        /// </summary>
        public string RegistryReadRunPath()
        {
            // The key is opened read-only and disposed once the value is read.
            using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\RenreVia"))
            {
                return key?.GetValue("RunPath") as string ?? "";
            }
        }
    }
}
