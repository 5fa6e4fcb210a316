/*
 * Converts a Navisworks file to SVF by driving an installed Navisworks Manage through its
 * automation assembly and a batch add-in, then returns the zipped result as JSON. ExportNwsSvf
 * parses the parameters, finds the install folder through the registry, checks the Dwg
 * LicenseSession and calls Export. Export saves a JobConfig to a temporary JSON file, loads the
 * automation assembly from the install folder, opens the input and runs the plugin with that file.
 * It maps the plugin's return code onto a LocalModelInfoEntity code. On success it zips the output
 * and makes sure the archive holds model.sdb, running the property database tool when needed.
 */
namespace RenreVia
{
    using RenreVia.BimApp;
    using RenreVia.Config;
    using RenreVia.Service;
    using RenreVia.Utility;
    using Microsoft.CSharp.RuntimeBinder;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Threading.Tasks;
    using System.Windows.Forms;

    internal class NwsModelService
    {
        public const string CLIENT_ID = "RenreVia";
        public const string FORMAT_YEAR_MONTH = "yyyyMM";
        public const string NAVISWORKS_FOLDER = @"C:\Program Files\Autodesk\Navisworks Manage 2017";
        /// <summary>
        /// Add-in id passed to ExecuteAddInPlugin, which selects the batch export plugin inside
        /// Navisworks.
        /// </summary>
        public const string PLUGIN_ID = "BimangleForgeEngineSampleBatch.Bimangle";
        public const string PRODUCT_NAME = "RenreVia BimEngine";

        /// <summary>
        /// Reads the same JSON array shape as the DWG export and keeps the last element's values.
        /// Nothing in this method is wrapped in a try, so a parse or registry error faults the
        /// returned Task. Export handles most of its own errors. The method has no await and runs
        /// synchronously.
        /// </summary>
        public async Task<object> ExportNwsSvf(string jsonStr)
        {
            Console.WriteLine("\t正在获取参数值....");
            string jsonObj = "";
            string LocalBasePath = "";
            string inputFilePath = "";
            string featureStr = "";
            string UserId = "";
            string modelName = "";
            JArray jArray = JArray.Parse(jsonStr);
            foreach (JToken jsonitem in jArray)
            {
                JObject job = (JObject)jsonitem;
                inputFilePath = job["inputfilePath"].ToString();
                LocalBasePath = job["localBasePath"].ToString();
                featureStr = job["featureStr"].ToString();
                UserId = job["userId"].ToString();
            }
            string installPath = "";
            // Years are tried in order from 2017 to 2020, and the loop stops at the first lookup
            // that does not return "false". If every lookup fails, installPath keeps "false". The
            // year picks the version string passed to the lookup.
            for (int Year = 2017; Year <= 2020; Year += 1)
            {
                string version = "";
                string displayName = "Navisworks Manage " + Year;

                switch (Year)
                {
                    case 2017:
                        version = "14";
                        break;

                    case 2018:
                        version = "15";
                        break;

                    case 2019:
                        version = "16";
                        break;

                    case 2020:
                        version = "17";
                        break;
                }
                installPath = TransModelService.Instance.getInstallPathByRegedit(displayName, version);
                if ("false".Equals(installPath)) { continue; } else { break; }
            }

            // Unlike the DWG export, the feature names are not parsed into an enum here. The list
            // goes unchanged into the job config as OutputOptions.
            modelName = FileAccessHelper.GetFileOralName(inputFilePath);
            List<string> featureList = new List<string>();
            if (featureStr != "")
            {
                string[] featureArr = featureStr.Split(new char[] { ',' });
                for (int j = 0; j < featureArr.Count(); j++)
                {
                    featureList.Add(featureArr[j]);
                }
            }

           using (var licenseSession = new Bimangle.ForgeEngine.Dwg.LicenseSession(CLIENT_ID, PRODUCT_NAME, null))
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
                    //允许转换
                    LocalModelInfoEntity localModelInfoEntity = Export(installPath, inputFilePath, LocalBasePath, UserId, "svf", featureList);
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
            return jsonObj;
        }

        public static LocalModelInfoEntity Export(string nwFolderPath, string inputFilePath, string outputPath, string userId, string format, List<string> features)
        {
            LocalModelInfoEntity localModelInfoEntity = null;
            string SubPathYearMonth = DateTime.Now.ToString(FORMAT_YEAR_MONTH);
            string svfZipFileNameWithoutExt = StringUtil.BuildSvfZipFileName(StringUtil.FileNameGuid, userId, false);

            try
            {
                string targetPath = Path.Combine(outputPath, userId, "model", SubPathYearMonth, svfZipFileNameWithoutExt);
                if (!Directory.Exists(targetPath))
                {
                    Console.WriteLine("\t创建文件夹路径....");
                    Directory.CreateDirectory(targetPath);
                }

                JobConfig job = new JobConfig()
                {
                    Format = format,
                    OutputPath = targetPath,
                    OutputOptions = features,
                };

                // The plugin receives its job only as a file path, so the config is written to a
                // timestamped JSON file in the temp folder. The finally block below deletes that
                // file after the plugin runs.
                string configFilePath = System.IO.Path.Combine(Path.GetTempPath(), DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".json");
                job.Save(configFilePath);

                // Process the Navisworks file

                Trace.WriteLine("\t正在启动 Autodesk Navisworks Automation...路劲====." + nwFolderPath);

                string automationFilePath = Path.Combine(nwFolderPath, "Autodesk.Navisworks.Automation.dll");
                Trace.WriteLine("automationFilePath==" + automationFilePath);
                // The application object is created through reflection from an assembly loaded by
                // absolute path. Every call on NavisworksApplication is therefore late-bound
                // through dynamic, and a missing member only fails at run time inside the try.
                var automationAssembly = Assembly.LoadFile(automationFilePath);
                dynamic NavisworksApplication = automationAssembly.CreateInstance("Autodesk.Navisworks.Api.Automation.NavisworksApplication", true);
                Trace.WriteLine("\tLaunch Autodesk Navisworks Automation succeeded!");

                try
                {
                    Console.WriteLine("\t打开源文件....");
                    // The hidden instance, with its progress display off, opens the input and runs
                    // the plugin. The integer it returns drives the mapping below: 0 is success,
                    // 101, 102 and 110 are copied into code, and any other value becomes 120.
                    NavisworksApplication.Visible = false;
                    NavisworksApplication.DisableProgress();

                    NavisworksApplication.AppendFile(inputFilePath);
                    int executeRetnCode = (int)NavisworksApplication.ExecuteAddInPlugin(PLUGIN_ID, configFilePath);
                    switch (executeRetnCode)
                    {
                        case 0:
                            Console.WriteLine("\t执行转换成功！");
                            break;

                        case 101:
                            Console.WriteLine("\t执行转换失败，参数无效!");
                            localModelInfoEntity = new LocalModelInfoEntity
                            {
                                code = 101,
                            };
                            break;

                        case 102:
                            Console.WriteLine("\t执行转换失败，无法加载job{0}配置!", configFilePath);
                            localModelInfoEntity = new LocalModelInfoEntity
                            {
                                code = 102,
                            };
                            break;

                        case 110:
                            Console.WriteLine("\t执行转换失败，许可证无效!");
                            localModelInfoEntity = new LocalModelInfoEntity
                            {
                                code = 110,
                            };
                            break;

                        default:
                            Console.WriteLine("\t执行转换失败，未知异常!");
                            localModelInfoEntity = new LocalModelInfoEntity
                            {
                                code = 120,
                            };
                            break;
                    }

                    // Only a zero return code zips and records the output. On any other code the
                    // entity carries just the failure code.
                    if (executeRetnCode == 0)
                    {
                        Console.WriteLine(@"outputPath===" + outputPath);
                        Console.WriteLine(@"targetPath====" + targetPath);
                        string fullSVFZipFilePath = targetPath + ".zip";
                        FileAccessHelper.DeleteFile(fullSVFZipFilePath);
                        ZipHelper.ZipFileDirectory(targetPath, fullSVFZipFilePath);

                        // If model.sdb is still absent after every retry, that is only logged, and
                        // the model record is built from the zip anyway.
                        bool checkRetn = checkGenerateModelsDb(fullSVFZipFilePath);
                        if (!checkRetn)
                        {
                            LogService.PageLog("model.sdb生成失败，：" + outputPath);
                        }
                        localModelInfoEntity = TransModelService.Instance.FetchLocalModelInfo(outputPath, targetPath, fullSVFZipFilePath);
                    }
                }
                finally
                {
                    // Disposing the automation instance and deleting the temporary config happen
                    // whether the plugin succeeded or threw.
                    NavisworksApplication?.Dispose();
                    FileAccessHelper.DeleteFile(configFilePath);
                }
            }
            catch (Exception ex)
            {
                // Any failure while loading Navisworks, opening the file or converting it is
                // traced, shown in a message box and reported as code 120, the same code as an
                // unknown plugin result.
                Trace.WriteLine(ex.ToString());
                MessageBox.Show(ex.ToString());
                localModelInfoEntity = new LocalModelInfoEntity
                {
                    code = 120,
                };
            }

            return localModelInfoEntity;
        }

        /// <summary>
        /// Same check-and-regenerate loop as the DWG service, but with five attempts by default.
        /// For example, if the archive lacks model.sdb and no tool run adds it, the tool runs five
        /// times and false is returned.
        /// </summary>
        public static bool checkGenerateModelsDb(string targetPath, int retry = 5)
        {
            bool hasModelsSdb = ZipHelper.hasModelSdb(targetPath, null, "model.sdb", "gb2312");
            for (int i = 0; i < retry; i++)
            {
                if (hasModelsSdb)
                {
                    break;
                }
                using (Process p = GenerateModelsDb(targetPath))
                {
                    p?.WaitForExit();
                }
                hasModelsSdb = ZipHelper.hasModelSdb(targetPath, null, "model.sdb", "gb2312");
            }

            return hasModelsSdb;
        }

        public static Process GenerateModelsDb(string filePath)
        {
            if (!System.IO.File.Exists(filePath)) return null;

            string toolPath = SystemUtil.GetCreatePropDbToolsPath();

            if (!System.IO.File.Exists(toolPath)) return null;
            // For example, C:\My Models\a.zip becomes -i "C:\My Models\a.zip", while a path
            // without spaces is passed bare.
            string arguments = "-i " + (filePath.Contains(' ') ? "\"" + filePath + "\"" : filePath);
            ProcessStartInfo psi = new ProcessStartInfo(toolPath, arguments)
            {
                CreateNoWindow = true,//是否创建窗口 
                UseShellExecute = false,
                RedirectStandardError = true,//重定向 错误Error 
                RedirectStandardInput = true,//重定向 输入Input 
                RedirectStandardOutput = true//重定向 输出OperationalResult 
            };
            Process proc = Process.Start(psi);

            if (proc != null)
            {
                // Standard error is read asynchronously while standard output is read to the end,
                // so neither pipe stalls the tool. The captured output is logged with the file
                // path before the process is handed back for WaitForExit.
                proc.BeginErrorReadLine();
                string toolOutput = proc.StandardOutput.ReadToEnd();
                LogService.PageLog("|||||||===========" + filePath + "|||||||" + toolOutput);
                return proc;
            }

            return null;
        }
    }
}
