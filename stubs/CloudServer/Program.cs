// Stand-in for the cloud model-upload API and the local RenreVia service, in one HttpListener
// program on 127.0.0.1: CloudServer.exe PORT TASKS_JSON STORE_DIR. It serves the task list from
// the TASKS_JSON file, stores checked blocks under STORE_DIR, merges them, and prints each event
// posted to /RenreVia/ on a line of its own.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace CloudServer
{
    public class Program
    {
        private static readonly Encoding Latin1 = Encoding.GetEncoding("ISO-8859-1");

        private static JArray tasks;
        private static string store;

        public static int Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.Error.WriteLine("usage: CloudServer.exe PORT TASKS_JSON STORE_DIR");
                return 1;
            }
            tasks = JArray.Parse(File.ReadAllText(args[1]));
            store = args[2];
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
            listener.Start();
            Console.WriteLine("listening on " + args[0]);
            while (true)
            {
                var context = listener.GetContext();
                object answer;
                try
                {
                    answer = Answer(context.Request.Url.AbsolutePath, ReadFields(context.Request));
                }
                catch (Exception ex)
                {
                    answer = Result(false, ex.Message, null);
                }
                var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(answer));
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private static object Answer(string path, Dictionary<string, string> fields)
        {
            if (path.StartsWith("/RenreVia/"))
            {
                Console.WriteLine("event " + Field(fields, "eventCode") + " " + Field(fields, "data"));
                return Result(true, null, null);
            }
            if (path == "/modeluploadtask/uploadTaskListByCorpAndUser")
            {
                var mine = tasks.Where(t => new[] { "corpId", "userId", "clientNo" }.All(k => (string)t[k] == Field(fields, k)));
                return Result(true, null, new JArray(mine));
            }
            string taskId = Field(fields, "taskId");
            if (!tasks.Any(t => (string)t["taskId"] == taskId))
            {
                return Result(false, "no task " + taskId, null);
            }
            string name = Path.GetFileName(Field(fields, "name"));
            string folder = Path.Combine(store, taskId);
            if (path == "/modeluploadtaskv2/upload")
            {
                byte[] block = Latin1.GetBytes(Field(fields, "file"));
                if (Md5(block) != Field(fields, "fileIndexCode"))
                {
                    return Result(false, "block checksum differs", null);
                }
                string index = int.Parse(Field(fields, "fileIndex")).ToString();
                Directory.CreateDirectory(folder);
                File.WriteAllBytes(Path.Combine(folder, name + ".part" + index), block);
                Console.WriteLine("block " + taskId + " " + index);
                return Result(true, null, null);
            }
            if (path == "/modeluploadtaskv2/merge")
            {
                var parts = Enumerable.Range(0, int.Parse(Field(fields, "total"))).Select(i => Path.Combine(folder, name + ".part" + i)).ToList();
                string missing = parts.FirstOrDefault(p => !File.Exists(p));
                if (parts.Count == 0 || missing != null)
                {
                    return Result(false, "missing block " + missing, null);
                }
                var merged = parts.SelectMany(File.ReadAllBytes).ToArray();
                File.WriteAllBytes(Path.Combine(folder, name), merged);
                parts.ForEach(File.Delete);
                Console.WriteLine("merged " + taskId + " " + name);
                return Result(true, null, Md5(merged));
            }
            return Result(false, "no such path " + path, null);
        }

        private static object Result(bool isOk, string msg, object data)
        {
            return new { isOk, msg, data };
        }

        private static string Field(Dictionary<string, string> fields, string name)
        {
            string value;
            return fields.TryGetValue(name, out value) ? value : null;
        }

        private static string Md5(byte[] bytes)
        {
            using (var md5 = MD5.Create())
            {
                return string.Concat(md5.ComputeHash(bytes).Select(b => b.ToString("x2")));
            }
        }

        /// <summary>
        /// The fields of a form-urlencoded or multipart/form-data body. A file part's value keeps
        /// its bytes as ISO-8859-1 characters.
        /// </summary>
        private static Dictionary<string, string> ReadFields(HttpListenerRequest request)
        {
            var fields = new Dictionary<string, string>();
            string body;
            using (var reader = new StreamReader(request.InputStream, Latin1))
            {
                body = reader.ReadToEnd();
            }
            string type = request.ContentType ?? "";
            if (type.StartsWith("multipart/form-data"))
            {
                string boundary = "--" + type.Substring(type.IndexOf("boundary=") + 9);
                foreach (var part in body.Split(new[] { boundary }, StringSplitOptions.None))
                {
                    int headerEnd = part.IndexOf("\r\n\r\n");
                    int nameStart = part.IndexOf("name=\"");
                    if (headerEnd < 0 || nameStart < 0) continue;
                    nameStart += 6;
                    string name = part.Substring(nameStart, part.IndexOf('"', nameStart) - nameStart);
                    string value = part.Substring(headerEnd + 4, part.Length - headerEnd - 6);
                    bool isFile = part.Substring(0, headerEnd).Contains("filename=");
                    fields[name] = isFile ? value : Encoding.UTF8.GetString(Latin1.GetBytes(value));
                }
            }
            else
            {
                foreach (var pair in body.Split('&').Where(p => p.Contains("=")))
                {
                    string[] kv = pair.Split(new[] { '=' }, 2);
                    fields[Decode(kv[0])] = Decode(kv[1]);
                }
            }
            return fields;
        }

        private static string Decode(string text)
        {
            return Uri.UnescapeDataString(Encoding.UTF8.GetString(Latin1.GetBytes(text)).Replace('+', ' '));
        }
    }
}
