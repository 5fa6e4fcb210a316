/*
 * Exercises DwgModelService on a machine with no activated licence. An export job is refused but
 * still creates its base folder. The licence query reports not activated and gives this machine's
 * client number. Importing an unactivated key file deploys nothing. Oem.json values replace the
 * default branding. The font folder is derived from the RunPath value under HKEY_LOCAL_MACHINE,
 * which the test restores or deletes afterwards.
 */
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using RenreVia.Service;
using RenreVia.Utility;
using System;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace RenreVia.Tests
{
    public class DwgModelServiceTests
    {
        [Fact]
        public async Task DwgExportIsRefusedByTheLicenceAndStillMakesTheBaseFolder()
        {
            string basePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            // StartExport takes a JSON array of job objects as a string. The base folder is a
            // fresh GUID path, so the directory assertion only passes if the export itself created
            // it.
            var job = new JArray(new JObject
            {
                ["inputfilePath"] = "/tmp/plan.dwg",
                ["localBasePath"] = basePath,
                ["featureStr"] = "GenerateModelsDb",
                ["userId"] = "u1",
            });

            var answer = JObject.Parse((string)await new DwgModelService().StartExport(job.ToString()));

            Assert.False((bool)answer["IsActivated"]);
            Assert.True(Directory.Exists(basePath));
        }

        [Fact]
        public async Task LicenseShowsThisMachineNotActivated()
        {
            var answer = JObject.Parse((string)await new DwgModelService().LoadAuthorLicenseInfo(null));

            Assert.False((bool)answer["licenseInfo"]["IsActivated"]);
            Assert.Equal(TransModelService.Instance.GenerateClientNo(), (string)answer["clientNo"]);
        }

        [Fact]
        public async Task LicenseImportOfAnUnactivatedKeyDeploysNothing()
        {
            string keyFile = Path.GetTempFileName();
            File.WriteAllText(keyFile, "SOME-KEY");
            // This is the path a successful import would deploy the key to, and it must stay
            // absent after the refused import.
            string deployed = Path.Combine(DriverUtil.PragramData_RenreVia_Cache, DwgModelService.CLIENT_ID + ".bdipdll");

            // A present but unactivated key and a missing key file both produce an empty string.
            Assert.Equal("", await new DwgModelService().exportLicenseInfo(keyFile));
            Assert.False(File.Exists(deployed));
            Assert.Equal("", await new DwgModelService().exportLicenseInfo(keyFile + ".missing"));
        }

        [Fact]
        public void OemJsonOverridesTheDefaultsUnlessTheGeneratorIsBroken()
        {
            string home = TestFolder.New();
            string oemFile = Path.Combine(home, "Oem.json");

            File.WriteAllText(oemFile, "{\"copyright\":\"(c) Us\",\"generator\":\"Gen {0}\",\"title\":\"Our title\"}");
            var oem = DwgModelService.GetOemInfo(home);
            Assert.Equal("(c) Us", oem.Copyright);
            // The generator value is used as a format pattern, and its {0} is filled in.
            Assert.Equal("Gen (For Revit) 1.6.6", oem.Generator);
            Assert.Equal("Our title", oem.Title);

            // A malformed pattern makes GetOemInfo fall back to its default generator text instead
            // of throwing.
            File.WriteAllText(oemFile, "{\"generator\":\"Gen {\"}");
            Assert.Equal("RenreVia BimEngine v1.6.6", DwgModelService.GetOemInfo(home).Generator);
        }

        [Fact]
        public void FontFolderIsBesideTheRegisteredRunPath()
        {
            using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\RenreVia"))
            {
                object saved = key.GetValue("RunPath");
                try
                {
                    key.SetValue("RunPath", @"C:\App\run.exe");
                    Assert.Equal(Path.Combine(@"C:\App\", "fonts"), DwgModelService.GetFontFolderPath());

                    key.SetValue("RunPath", "run.exe");
                    Assert.Equal("fonts", DwgModelService.GetFontFolderPath());
                }
                finally
                {
                    if (saved == null) key.DeleteValue("RunPath"); else key.SetValue("RunPath", saved);
                }
            }
        }
    }
}
