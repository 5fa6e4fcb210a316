/*
 * Describes a conversion job (format, mode, output path and output options) and moves it to and
 * from a UTF-8 JSON file through Json.NET. Because the class carries DataContract, only the
 * DataMember properties are written, under their lowercase names.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Text;

namespace RenreVia.Config
{
    /// <summary>
    /// 转换任务配置
    /// </summary>
    [Serializable]
    [DataContract]
    internal class JobConfig
    {
        #region json

        /// <summary>
        /// With EmitDefaultValue off, null strings and lists and a Mode of 0 are left out of the
        /// JSON.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "format")]
        public string Format { get; set; }

        [DataMember(EmitDefaultValue = false, Name = "mode")]
        public int Mode { get; set; }

        [DataMember(EmitDefaultValue = false, Name = "outputPath")]
        public string OutputPath { get; set; }

        [DataMember(EmitDefaultValue = false, Name = "outputOptions")]
        public List<string> OutputOptions { get; set; }


        public static JobConfig Load(string jobFilePath)
        {
            // A missing file yields null rather than an exception, so callers must check the
            // result.
            if (!File.Exists(jobFilePath)) return null;
            string json = File.ReadAllText(jobFilePath, Encoding.UTF8);
            var jobConfig = JsonConvert.DeserializeObject<JobConfig>(json);
            return jobConfig;
        }

        public void Save(string jobFilePath)
        {
            string json = JsonConvert.SerializeObject(this, Formatting.Indented);
            File.WriteAllText(jobFilePath, json, Encoding.UTF8);
        }
        #endregion

    }
}
