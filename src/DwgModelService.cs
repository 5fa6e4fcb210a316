/*
 * Runs a DWG drawing conversion through the ForgeEngine Dwg exporter and returns the result as a
 * JSON string. It also reads, imports and shows the license that gates that conversion.
 * StartExport parses a JSON array of parameters, checks a LicenseSession, and builds an
 * ExportSetting whose fonts, features and branding come from GetFontFolderPath, GetOemInfo and
 * GetHomePath. It then runs the Exporter, zips the output folder, and asks TransModelService for
 * the model record and a client number. LoadAuthorLicenseInfo and exportLicenseInfo read or deploy
 * a license through the dwgApp entity and report it with a client number in the same JSON shape.
 */
namespace RenreVia
{
    using Bimangle.ForgeEngine.Dwg;
    using Bimangle.ForgeEngine.Common.Types;
    using Bimangle.ForgeEngine.Common.Formats.Svf.Dwg;
    using Bimangle.ForgeEngine.Common.Formats.Svf;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Threading;
    using System.Windows.Forms;
    using Newtonsoft.Json;
    using RenreVia.Utility;
    using RenreVia.Config;
    using RenreVia.BimApp;
    using Newtonsoft.Json.Linq;
    using Bimangle.Libs.License.Types;
    using RenreVia.Service;
    using System.Threading.Tasks;

    public class DwgModelService
    {
        public const string CLIENT_ID = "RenreVia";
        public const string PRODUCT_NAME = "RenreVia BimEngine";

        public const string FORMAT_YEAR_MONTH = "yyyyMM";

        /// <summary>
        /// Per-instance license entity whose client id and key code both carry CLIENT_ID. The two
        /// license methods query and deploy through it, while StartExport opens its own
        /// LicenseSession with the same two constants.
        /// </summary>
        private readonly LicInfoEntity dwgApp = new LicInfoEntity
        {
            CLIENT_ID = CLIENT_ID,
            PRODUCT_NAME = PRODUCT_NAME,
            LicKeyCode = CLIENT_ID,
        };

        /// <summary>
        /// Static, so every DwgModelService instance in the process hands the same token to its
        /// exports. A CancellationTokenSource stays cancelled once cancelled, and the getter below
        /// keeps returning this one instance after creating it on first use.
        /// </summary>
        private static CancellationTokenSource _CancellationTokenSource;

        private static CancellationTokenSource CancellationTokenSourceInstance
        {
            get
            {
                if (_CancellationTokenSource == null)
                {
                    _CancellationTokenSource = new CancellationTokenSource();
                }

                return _CancellationTokenSource;
            }
        }

        /// <summary>
        /// Expects jsonStr to be a JSON array of objects with inputfilePath, localBasePath,
        /// featureStr and userId keys. Each element overwrites the four locals, so only the last
        /// element counts. A missing key makes the indexer return null and ToString throw before
        /// the try, which faults the returned Task. The method has no await, so the whole
        /// conversion runs synchronously before the Task is handed back. An invalid license yields
        /// JSON with only IsActivated false. An exception inside the try is shown in a message box
        /// and leaves jsonObj as the empty string.
        /// </summary>
        public async Task<object> StartExport(string jsonStr)
        {
            Console.WriteLine("\t正在获取参数值....");
            Action<int> progressCallback = null;
            string LocalBasePath = "";
            string inputFilePath = "";
            string featureStr = "";
            string UserId = "";
            string modelName = "";
            string FileNameGuid = "";
            string jsonObj = "";
            JArray jArray = JArray.Parse(jsonStr);
            foreach (JToken jsonitem in jArray)
            {
                JObject job = (JObject)jsonitem;
                inputFilePath = job["inputfilePath"].ToString();
                LocalBasePath = job["localBasePath"].ToString();
                featureStr = job["featureStr"].ToString();
                UserId = job["userId"].ToString();
            }
            // An empty localBasePath fails Directory.Exists and then makes CreateDirectory throw
            // here, outside the try.
            if (!Directory.Exists(LocalBasePath))
            {
                Console.WriteLine("\t创建文件夹路径....");
                Directory.CreateDirectory(LocalBasePath);
            }

            try
            {
                using (var licenseSession =
                    new LicenseSession(CLIENT_ID, PRODUCT_NAME, null))
                {
                    if (!licenseSession.IsValid)
                    {
                        DataInfoEntity dataInfo = new DataInfoEntity();
                        dataInfo.IsActivated = licenseSession.IsValid;
                        jsonObj = JsonConvert.SerializeObject(dataInfo);
                        return jsonObj;
                    }
                    if (licenseSession.IsValid)
                    {
                        // Output goes to LocalBasePath\UserId\model\<six-digit year-month>\<zip
                        // name>. The zip name is built from a fresh GUID with its dashes removed,
                        // which gives 32 hex characters, plus the user id.
                        string SubPathYearMonth = DateTime.Now.ToString(FORMAT_YEAR_MONTH);
                        FileNameGuid = Guid.NewGuid().ToString().Replace("-", "");
                        string svfZipFileNameWithoutExt = StringUtil.BuildSvfZipFileName(FileNameGuid, UserId, false);
                        string targetPath = Path.Combine(LocalBasePath, UserId, "model", SubPathYearMonth, svfZipFileNameWithoutExt);

                        FileAccessHelper.CreateDirectory(targetPath);

                        modelName = FileAccessHelper.GetFileOralName(inputFilePath);
                        string fontFolderPath = DriverUtil.PragramData_RenreVia_BimEngineDwg_CLI_Fonts;
                        FileAccessHelper.CreateDirectory(fontFolderPath);
                        Console.WriteLine("\t授权成功");
                        var setting = new ExportSetting();
                        // HZTXT.SHX is the fallback shape font handed to the exporter. FontPath
                        // lists only the fonts folder found beside the installed program.
                        setting.DefaultFontName = "HZTXT.SHX";
                        setting.InputPath = inputFilePath;
                        setting.OutputPath = targetPath;
                        setting.FontPath = new List<string> { GetFontFolderPath() };
                        setting.Features = new List<FeatureType>();
                        List<string> featureList = new List<string>();
                        string[] featureArr = null;
                        // featureStr is a comma-separated list of FeatureType names. An empty
                        // string gives no features at all. Each piece is matched against the enum
                        // ignoring case, and a piece that does not parse is skipped without error,
                        // so only recognised names reach setting.Features.
                        if (featureStr != "")
                        {
                            featureArr = featureStr.Split(new char[] { ',' });
                            for (int i = 0; i < featureArr.Count(); i++)
                            {
                                featureList.Add(featureArr[i]);
                            }
                        }

                        if (featureList != null)
                        {
                            foreach (var item in featureList)
                            {
                                FeatureType featureType;
                                if (Enum.TryParse(item ?? "", true, out featureType))
                                {
                                    setting.Features.Add(featureType);
                                }
                            }
                        }
                        // Oem.json in the ProgramData home folder can override the branding, and
                        // the exporter itself is created on that same home folder.
                        setting.Oem = GetOemInfo(GetHomePath());
                        var exporter = new Exporter(GetHomePath());
                        // Export blocks until it finishes and observes the shared cancellation
                        // token. Each progress value is cast to int before being passed on.
                        exporter.Export(setting, x =>
                        {
                            progressCallback?.Invoke((int)x);
                        }, CancellationTokenSourceInstance.Token);

                        // The archive sits beside the output folder with the same name plus .zip.
                        // Any earlier archive at that path is deleted first, so the zip is built
                        // from scratch.
                        string fullSVFZipFilePath = targetPath + ".zip";
                        FileAccessHelper.DeleteFile(fullSVFZipFilePath);
                        ZipHelper.ZipFileDirectory(targetPath, fullSVFZipFilePath);

                        // TransModelService derives the model record from the base path, the
                        // output folder and the zip. That record, a client number and the license
                        // flag make up the returned JSON.
                        LocalModelInfoEntity localModelInfoEntity = TransModelService.Instance.FetchLocalModelInfo(LocalBasePath, targetPath, fullSVFZipFilePath);
                        string clientNo = TransModelService.Instance.GenerateClientNo();
                        DataInfoEntity dataInfo = new DataInfoEntity()
                        {
                            modelName = modelName,
                            clientNo = clientNo,
                            localModelInfoEntity = localModelInfoEntity,
                            IsActivated = licenseSession.IsValid
                        };
                        jsonObj = JsonConvert.SerializeObject(dataInfo);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return jsonObj;
        }
        /// <summary>
        /// Reads the current license through dwgApp and returns it with a new client number as
        /// JSON. When no license info comes back, it only logs and returns an empty string.
        /// </summary>
        public async Task<object> LoadAuthorLicenseInfo(object obj)
        {
            string jsonObj = "";
            var licenseInfo = dwgApp.GetLicenseInfo(true, null);

            if (licenseInfo == null)
            {
                LogService.PageLog("授权信息加载失败licenseInfo为空==" + licenseInfo);
            }
            else
            {
                string clientNo = TransModelService.Instance.GenerateClientNo();
                DataInfoEntity dataInfo = new DataInfoEntity()
                {
                    licenseInfo = licenseInfo,
                    clientNo = clientNo,
                };
                jsonObj = JsonConvert.SerializeObject(dataInfo);
            }
            return jsonObj;
        }

        /// <summary>
        /// Imports a license file. The key is first loaded from filepath to inspect it, and the raw
        /// file bytes are deployed only when that key reports IsActivated. The license is then read
        /// again, so the JSON reflects what was actually deployed. An empty string means the file
        /// was rejected, the deployment returned false, or the re-read returned null.
        /// </summary>
        public async Task<object> exportLicenseInfo(string filepath)
        {
            bool flag = false;
            var licenseInfo = dwgApp.LoadLicenseKeyFromFile(filepath);
            if (licenseInfo != null)
            {
                LogService.PageLog("导入授权文件得到licenseInfo：IsActivated=" + licenseInfo.IsActivated + "；HardwareId" + licenseInfo.HardwareId);
            }
            else
            {
                LogService.PageLog("导入授权文件得到licenseInfo==" + licenseInfo);
            }

            if (licenseInfo != null && licenseInfo.IsActivated)
            {
                var bytes = File.ReadAllBytes(filepath);

                flag = dwgApp.DeployLicenseFile(bytes);
            }
            string jsonObj = "";
            if (flag)
            {
                var showLicenseInfo = dwgApp.GetLicenseInfo(true, null);

                if (showLicenseInfo == null)
                {
                    LogService.PageLog("授权信息加载失败licenseInfo为空==" + showLicenseInfo);
                }
                else
                {
                    string clientNo = TransModelService.Instance.GenerateClientNo();
                    DataInfoEntity dataInfo = new DataInfoEntity()
                    {
                        licenseInfo = showLicenseInfo,
                        clientNo = clientNo,
                    };
                    jsonObj = JsonConvert.SerializeObject(dataInfo);
                }
            }
            return jsonObj;
        }

        /// <summary>
        /// Takes the run path from the registry, keeps everything up to and including the last
        /// backslash, and appends fonts. For example, C:\App\run.exe gives C:\App\fonts. A path
        /// with no backslash makes LastIndexOf return -1, so the substring is empty and the result
        /// is just fonts.
        /// </summary>
        public static string GetFontFolderPath()
        {
            string path = InstallService.Instance.RegistryReadRunPath();
            int lastBackslash = path.LastIndexOf("\\");
            string folderPath = path.Substring(0, lastBackslash + 1);
            string fonts_path = Path.Combine(folderPath, "fonts");
            return fonts_path;
        }

        /// <summary>
        /// Opens the library's license dialog for the same client id and product name that the
        /// export sessions check, owned by parent when one is given.
        /// </summary>
        public static void ShowLicenseDialog(IWin32Window parent = null)
        {
            LicenseSession.ShowLicenseDialog(
                CLIENT_ID,
                PRODUCT_NAME,
                parent, null);
        }

        /// <summary>
        /// Looks for a model.sdb entry in the archive at targetPath, reading entry names as gb2312.
        /// If it is missing, the method runs the property database tool, waits for it to exit and
        /// looks again, up to retry times. It returns whether the entry was found in the end. With
        /// retry 0 only the first check runs.
        /// </summary>
        private bool checkGenerateModelsDb(string targetPath, int retry = 10)
        {
            bool hasModelsSdb = ZipHelper.hasModelSdb(targetPath, null, "model.sdb", "gb2312");
            for (int i = 0; i < retry; i++)
            {
                if (hasModelsSdb)
                {
                    break;
                }
                else
                {
                    using (Process p = GenerateModelsDb(targetPath))
                    {
                        p?.WaitForExit();
                    }
                    hasModelsSdb = ZipHelper.hasModelSdb(targetPath, null, "model.sdb", "gb2312");
                }

            }
            return hasModelsSdb;
        }

        /// <summary>
        /// Returns null when the file or the tool is missing, or when no process was started.
        /// Otherwise the tool gets the archive path after -i, quoted only when the path contains a
        /// space.
        /// </summary>
        private Process GenerateModelsDb(string filePath)
        {
            if (!System.IO.File.Exists(filePath)) return null;

            string toolPath = SystemUtil.GetCreatePropDbToolsPath();
            if (!System.IO.File.Exists(toolPath)) return null;
            string arguments = "-i " + (filePath.Contains(' ') ? "\"" + filePath + "\"" : filePath);
            ProcessStartInfo psi = new ProcessStartInfo(toolPath, arguments);
            psi.CreateNoWindow = true;//是否创建窗口 
            psi.UseShellExecute = false;
            psi.RedirectStandardError = true;//重定向 错误Error 
            psi.RedirectStandardInput = true;//重定向 输入Input 
            psi.RedirectStandardOutput = true;//重定向 输出OperationalResult 
            Process proc = Process.Start(psi);

            if (proc != null)
            {
                // Reading standard error asynchronously while standard output is read to the end
                // keeps either redirected pipe from filling and stalling the tool. By the time the
                // process is returned its output is drained, so the caller's WaitForExit only
                // waits for the exit.
                proc.BeginErrorReadLine();
                proc.StandardOutput.ReadToEnd();
                return proc;
            }

            return null;
        }


        /// <summary>
        /// Under CommonApplicationData, for example C:\ProgramData\RenreVia\RenreVia.ForgeEngine.Dwg
        /// on a default Windows install.
        /// </summary>
        public static string GetHomePath()
        {
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), CLIENT_ID,
                "RenreVia.ForgeEngine.Dwg");
            return path;
        }

        public static OemInfo GetOemInfo(string homePath)
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            OemInfo setting = new OemInfo();
            setting.Copyright = assembly.GetCustomAttribute<AssemblyCopyrightAttribute>()?.Copyright ??
                               "Copyright © BimAngle 2017-2019";
            setting.Generator = "RenreVia BimEngine v1.6.6";
            setting.Title = "BimAngle.com";

            var oemFilePath = Path.Combine(homePath, "Oem.json");
            if (File.Exists(oemFilePath))
            {
                try
                {
                    string strJson = File.ReadAllText(oemFilePath, Encoding.UTF8);
                    JObject json = JObject.Parse(strJson);
                    var copyright = json.Value<string>("copyright");
                    if (!string.IsNullOrWhiteSpace(copyright))
                    {
                        setting.Copyright = copyright;
                    }
                    var generator = json.Value<string>("generator");
                    if (!string.IsNullOrWhiteSpace(generator))
                    {
                        setting.Generator = string.Format(generator, "(For Revit) 1.6.6");
                    }
                    var title = json.Value<string>("title");
                    if (!string.IsNullOrWhiteSpace(title))
                    {
                        setting.Title = title;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                }
            }
            return setting;
        }
    }
}
