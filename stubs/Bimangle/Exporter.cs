// Plain stand-in for the BimAngle ForgeEngine DWG converter: it writes no SVF, only one file that
// names what it was asked to convert.
using Bimangle.ForgeEngine.Common.Formats.Svf.Dwg;
using Bimangle.ForgeEngine.Common.Types;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Bimangle.ForgeEngine.Dwg
{
    public class ExportSetting
    {
        public string DefaultFontName { get; set; }
        public string InputPath { get; set; }
        public string OutputPath { get; set; }
        public List<string> FontPath { get; set; }
        public List<FeatureType> Features { get; set; }
        public OemInfo Oem { get; set; }
    }

    public class Exporter
    {
        public Exporter(string homePath)
        {
        }

        public void Export(ExportSetting setting, Action<double> progress, CancellationToken token)
        {
            progress?.Invoke(0);
            token.ThrowIfCancellationRequested();
            Directory.CreateDirectory(setting.OutputPath);
            File.WriteAllLines(Path.Combine(setting.OutputPath, "export.txt"), new[]
            {
                "input: " + setting.InputPath,
                "features: " + string.Join(",", setting.Features ?? new List<FeatureType>()),
                "title: " + setting.Oem?.Title,
            });
            progress?.Invoke(100);
        }
    }
}

namespace Bimangle.ForgeEngine.Common.Types
{
    public class OemInfo
    {
        public string Copyright { get; set; }
        public string Generator { get; set; }
        public string Title { get; set; }
    }
}

namespace Bimangle.ForgeEngine.Common.Formats.Svf.Dwg
{
    public enum FeatureType
    {
        GenerateModelsDb,
        GenerateThumbnail,
        IncludeLayouts,
        IncludeInvisibleLayers,
    }
}

namespace Bimangle.ForgeEngine.Common.Formats.Svf.Revit
{
    public enum FeatureType
    {
    }
}
