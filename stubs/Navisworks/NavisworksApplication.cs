// Plain stand-in for Navisworks Automation: it opens no model and runs no real plug-in. The export
// plug-in's job is played by writing one file that names the model, the format and the options.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Autodesk.Navisworks.Api.Automation
{
    public class NavisworksApplication : IDisposable
    {
        public const string EXPORT_PLUGIN_ID = "BimangleForgeEngineSampleBatch.Bimangle";

        private readonly List<string> files = new List<string>();

        public bool Visible { get; set; }

        public void DisableProgress()
        {
        }

        public void AppendFile(string path)
        {
            if (!File.Exists(path)) throw new FileNotFoundException("Model not found", path);
            files.Add(path);
        }

        /// <summary>
        /// Runs the export plug-in on the job file args[0]: 101 for bad arguments, 102 when the
        /// job can't be loaded, 0 when the output is written.
        /// </summary>
        public int ExecuteAddInPlugin(string pluginId, params string[] args)
        {
            if (pluginId != EXPORT_PLUGIN_ID || files.Count == 0 || args.Length == 0) return 101;
            Job job;
            try
            {
                using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(File.ReadAllText(args[0]))))
                {
                    job = (Job)new DataContractJsonSerializer(typeof(Job)).ReadObject(stream);
                }
            }
            catch (Exception)
            {
                return 102;
            }
            if (job.Format != "svf") return 101;
            Directory.CreateDirectory(job.OutputPath);
            File.WriteAllLines(Path.Combine(job.OutputPath, "export.txt"), new[]
            {
                "model: " + files[files.Count - 1],
                "format: " + job.Format,
                "options: " + string.Join(",", job.OutputOptions ?? new List<string>()),
            });
            return 0;
        }

        public void Dispose()
        {
        }

        [DataContract]
        private class Job
        {
            [DataMember(Name = "format")]
            public string Format { get; set; }

            [DataMember(Name = "outputPath")]
            public string OutputPath { get; set; }

            [DataMember(Name = "outputOptions")]
            public List<string> OutputOptions { get; set; }
        }
    }
}
