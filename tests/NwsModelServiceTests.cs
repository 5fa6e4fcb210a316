/*
 * Tests NwsModelService. The install lookup reads uninstall registry entries by display name and
 * major version. Export runs against a given Navisworks folder, producing either a zip with a
 * fixed layout or code 101. checkGenerateModelsDb adds model.sdb to a zip that lacks it.
 */
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using RenreVia.Service;
using RenreVia.Utility;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace RenreVia.Tests
{
    public class NwsModelServiceTests
    {
        private const string UNINSTALL_KEY = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

        /// <summary>
        /// The stand-in's Autodesk.Navisworks.Automation.dll lands beside the tests.
        /// </summary>
        private static readonly string NavisworksFolder = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// Each call returns a new model file in its own fresh folder.
        /// </summary>
        private static string NewModel()
        {
            string model = Path.Combine(TestFolder.New(), "house.nwd");
            File.WriteAllText(model, "model");
            return model;
        }

        [Fact]
        public async Task NwsFindsTheRegisteredNavisworksAndIsRefusedByTheLicence()
        {
            // A uniquely named subkey is created and then deleted in finally, so the real
            // uninstall list is left as it was.
            string subKey = UNINSTALL_KEY + @"\RenreVia.Tests.Navisworks";
            using (var key = Registry.LocalMachine.CreateSubKey(subKey))
            {
                key.SetValue("DisplayName", "Navisworks Manage 2017");
                key.SetValue("DisplayVersion", "14.0.1");
                key.SetValue("InstallLocation", NavisworksFolder);
            }
            try
            {
                // Version 14 matches DisplayVersion 14.0.1 and returns its InstallLocation.
                // Version 15 does not match and returns the string "false".
                Assert.Equal(NavisworksFolder, TransModelService.Instance.getInstallPathByRegedit("Navisworks Manage 2017", "14"));
                Assert.Equal("false", TransModelService.Instance.getInstallPathByRegedit("Navisworks Manage 2017", "15"));

                var job = new JArray(new JObject
                {
                    ["inputfilePath"] = NewModel(),
                    ["localBasePath"] = TestFolder.New(),
                    ["featureStr"] = "GenerateModelsDb",
                    ["userId"] = "u1",
                });
                var answer = JObject.Parse((string)await new NwsModelService().ExportNwsSvf(job.ToString()));
                Assert.False((bool)answer["IsActivated"]);
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(subKey);
            }
        }

        [Fact]
        public void ExportZipsThePluginOutputWithModelSdb()
        {
            string output = TestFolder.New();

            var info = NwsModelService.Export(NavisworksFolder, NewModel(), output, "u1", "svf", new List<string> { "GenerateModelsDb" });

            Assert.Equal(0, info.code);
            string zipPath = Path.Combine(output, info.zipModelFilePath);
            // The zip goes under output/u1/model/yyyyMM, and zipModelFilePath is relative to the
            // output folder.
            Assert.Equal(Path.Combine(output, "u1", "model", DateTime.Now.ToString("yyyyMM")), Path.GetDirectoryName(zipPath));
            Assert.Equal(new FileInfo(zipPath).Length, info.zipModelFileSize);
            using (var zip = ZipFile.OpenRead(zipPath))
            {
                // The archive holds the plugin's export.txt plus model.sdb. Ordering by name makes
                // the comparison independent of entry order.
                Assert.Equal(new[] { "export.txt", "model.sdb" }, zip.Entries.Select(e => e.FullName).OrderBy(n => n));
            }
        }

        [Fact]
        public void ExportOfAFormatThePluginRefusesGives101AndNoZip()
        {
            string output = TestFolder.New();

            var info = NwsModelService.Export(NavisworksFolder, NewModel(), output, "u1", "obj", new List<string>());

            // Code 101 comes back instead of an exception, and no zip is written anywhere under
            // the output folder.
            Assert.Equal(101, info.code);
            Assert.Empty(Directory.GetFiles(output, "*.zip", SearchOption.AllDirectories));
        }

        [Fact]
        public void CheckGenerateModelsDbRunsTheToolOnAZipWithoutIt()
        {
            string folder = TestFolder.New();
            File.WriteAllText(Path.Combine(folder, "0.svf"), "svf");
            // The zip is written beside the folder, not inside it, so zipping does not pick up the
            // zip itself.
            string zipPath = folder + ".zip";
            ZipHelper.ZipFileDirectory(folder, zipPath);

            // True means the tool ran and added model.sdb to the existing zip, which must then
            // hold exactly one such entry.
            Assert.True(NwsModelService.checkGenerateModelsDb(zipPath));
            using (var zip = ZipFile.OpenRead(zipPath))
            {
                Assert.Single(zip.Entries, e => e.Name == "model.sdb");
            }
        }
    }
}
