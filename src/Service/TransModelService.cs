using Microsoft.Win32;
using RenreVia.Api;
using RenreVia.BimApp;
using RenreVia.Utility;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace RenreVia.Service
{
    /// <summary>
    /// Ties the model services to the local RenreVia service, the registry and this machine.
    /// </summary>
    public class TransModelService
    {
        public static readonly TransModelService Instance = new TransModelService();

        private const string UNINSTALL_KEY = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

        /// <summary>
        /// Tells the local RenreVia service of an event, with data as JSON. A failed post is only
        /// logged.
        /// </summary>
        public void OnClickMouseInvoke(string eventCode, object data, object sender, object args)
        {
            var parameters = new Dictionary<string, string>
            {
                { "eventCode", eventCode },
                { "data", JsonHelper.ConvertToJson(data) },
            };
            MicroCloudApi.CallApi(AppData.LocalRenreViaHttpServerUrl + "/event", parameters);
        }

        /// <summary>
        /// The InstallLocation of the uninstall entry whose DisplayName is displayName and whose
        /// DisplayVersion starts with version; "false" when there is none.
        /// </summary>
        public string getInstallPathByRegedit(string displayName, string version)
        {
            using (var uninstall = Registry.LocalMachine.OpenSubKey(UNINSTALL_KEY))
            {
                if (uninstall != null)
                {
                    foreach (var name in uninstall.GetSubKeyNames())
                    {
                        using (var key = uninstall.OpenSubKey(name))
                        {
                            if (displayName.Equals(key?.GetValue("DisplayName") as string)
                                && ((key.GetValue("DisplayVersion") as string) ?? "").StartsWith(version))
                            {
                                return key.GetValue("InstallLocation") as string;
                            }
                        }
                    }
                }
            }
            return "false";
        }

        /// <summary>
        /// This machine's number: the MD5 of its name, the same on every call.
        /// </summary>
        public string GenerateClientNo()
        {
            return FileAccessHelper.GetMd5HashFromByteArray(Encoding.UTF8.GetBytes(Environment.MachineName));
        }

        public LocalModelInfoEntity FetchLocalModelInfo(string basePath, string targetPath, string zipPath)
        {
            string relative = zipPath.Substring(basePath.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            return new LocalModelInfoEntity
            {
                code = 0,
                zipModelFilePath = relative,
                zipModelFileSize = FileAccessHelper.GetFileSize(zipPath),
            };
        }
    }
}
