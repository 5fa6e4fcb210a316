/*
 * Checks two configuration behaviours. A JobConfig written with Save and read back with Load keeps
 * its values and uses camel-case JSON keys. AppLocalConfig.Clone gives the copy its own Features
 * list, separate from the original's.
 */
using RenreVia.Config;
using System.Collections.Generic;
using System.IO;
using Xunit;
using RevitFeatureType = Bimangle.ForgeEngine.Common.Formats.Svf.Revit.FeatureType;

namespace RenreVia.Tests
{
    public class ConfigTests
    {
        [Fact]
        public void JobConfigSavesAndLoadsUnderLowercaseKeys()
        {
            string file = Path.GetTempFileName();
            new JobConfig { Format = "svf", Mode = 2, OutputPath = "/tmp/out", OutputOptions = new List<string> { "GenerateModelsDb" } }.Save(file);

            string json = File.ReadAllText(file);
            // Matching the quoted key names fixes the JSON spelling, so renaming a serialised
            // property fails here even if the round trip still works.
            Assert.Contains("\"format\"", json);
            Assert.Contains("\"outputOptions\"", json);
            var loaded = JobConfig.Load(file);
            Assert.Equal("svf", loaded.Format);
            Assert.Equal(2, loaded.Mode);
            Assert.Equal("/tmp/out", loaded.OutputPath);
            Assert.Equal(new[] { "GenerateModelsDb" }, loaded.OutputOptions);

            // Load of a path that does not exist gives null instead of throwing.
            Assert.Null(JobConfig.Load(file + ".missing"));
        }

        [Fact]
        public void CloneHasItsOwnFeatureList()
        {
            var original = new AppLocalConfig();
            var copy = original.Clone();
            copy.Features.Add((RevitFeatureType)0);

            Assert.Empty(original.Features);
        }
    }
}
