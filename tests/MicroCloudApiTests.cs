/*
 * Runs the uploader against a local HTTP server process loaded with a fixed task list. The tests
 * check chunked upload, filtering of tasks by client number, and request failure.
 * CloudServerFixture starts the server once per test class, seeds a random zip under BasePath, and
 * collects the server's stdout lines. Tests read those lines to see which blocks, merges and
 * events arrived. Parallel execution is off for the whole assembly, so the fixed port, the swapped
 * Console.Out and the registry keys are never used by two tests at once.
 */
using Newtonsoft.Json.Linq;
using RenreVia.Api;
using RenreVia.Service;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RenreVia.Tests
{
    /// <summary>
    /// Starts the stand-in cloud server on port 51888, where the local RenreVia service is too.
    /// </summary>
    public class CloudServerFixture : IDisposable
    {
        public const string Url = "http://127.0.0.1:51888/";

        public readonly string BasePath = TestFolder.New();
        public readonly string StorePath = TestFolder.New();
        /// <summary>
        /// The output event thread writes this list while tests read it, so every access locks the
        /// list itself.
        /// </summary>
        public readonly List<string> Lines = new List<string>();
        private readonly Process server;

        public CloudServerFixture()
        {
            string clientNo = TransModelService.Instance.GenerateClientNo();
            Directory.CreateDirectory(Path.Combine(BasePath, "u1"));
            // A fixed seed gives the same 7,000,000 bytes on each run, and the upload test expects
            // this file to go up as three blocks.
            var bytes = new byte[7000000];
            new Random(7).NextBytes(bytes);
            File.WriteAllBytes(Path.Combine(BasePath, "u1", "u1_model.zip"), bytes);
            // There are four tasks. Two belong to this machine, with upload types 11 and 12. One
            // points at a zip that does not exist. One has another client number, which querying
            // must filter out.
            var tasks = new JArray(
                Task("t11", 11, "u1_model.zip", clientNo),
                Task("t12", 12, "u1_model.zip", clientNo),
                Task("tmissing", 11, "missing.zip", clientNo),
                Task("tother", 11, "u1_model.zip", "another-machine"));
            string tasksFile = Path.Combine(TestFolder.New(), "tasks.json");
            File.WriteAllText(tasksFile, tasks.ToString());

            // CloudServer.exe must sit beside the test assembly. It takes the port, the task file
            // and the folder where merged uploads are stored, and the paths are quoted in case
            // they contain spaces.
            var psi = new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CloudServer.exe"), "51888 \"" + tasksFile + "\" \"" + StorePath + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            server = Process.Start(psi);
            server.OutputDataReceived += (s, e) => { lock (Lines) { if (e.Data != null) Lines.Add(e.Data); } };
            server.BeginOutputReadLine();
            // Waits up to ten seconds, in 100 ms steps, for the first output line, which counts as
            // the server being ready. If no line comes, the loop ends without an error.
            for (int i = 0; i < 100 && Read().Count == 0; i++)
            {
                Thread.Sleep(100);
            }
        }

        public List<string> Read()
        {
            lock (Lines)
            {
                // Returns a snapshot, so callers can enumerate it without holding the lock.
                return Lines.ToList();
            }
        }

        private static JObject Task(string taskId, int uploadType, string zip, string clientNo)
        {
            return new JObject
            {
                ["taskId"] = taskId,
                ["uploadType"] = uploadType,
                ["zipModelFilePath"] = Path.Combine("u1", zip),
                ["countTotal"] = 3,
                ["countSuccess"] = 0,
                ["corpId"] = "c1",
                ["userId"] = "u1",
                ["clientNo"] = clientNo,
            };
        }

        public void Dispose()
        {
            server.Kill();
        }
    }

    public class MicroCloudApiTests : IClassFixture<CloudServerFixture>
    {
        private readonly CloudServerFixture server;

        public MicroCloudApiTests(CloudServerFixture server)
        {
            this.server = server;
        }

        [Fact]
        public void UploadSendsBlocksMergesAndTellsTheLocalService()
        {
            var output = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(output);
            try
            {
                // Main's output is captured by redirecting Console.Out. Each JSON line it prints
                // is one task result, in the order t11, t12, tmissing.
                Assert.Equal(0, Program.Main(new[] { "upload", CloudServerFixture.Url, "c1", "u1", server.BasePath }));
            }
            finally
            {
                Console.SetOut(console);
            }
            var results = output.ToString().Split('\n').Where(l => l.StartsWith("{")).Select(JObject.Parse).ToList();
            Assert.Equal(3, results.Count);

            var zip = File.ReadAllBytes(Path.Combine(server.BasePath, "u1", "u1_model.zip"));
            var merged = File.ReadAllBytes(Path.Combine(server.StorePath, "t11", "u1_model.zip"));
            Assert.True((bool)results[0]["isOk"]);
            // A successful type 11 upload returns data that is a 32-character string, and the
            // merged file must equal the source byte for byte.
            Assert.Equal(32, ((string)results[0]["data"]).Length);
            Assert.Equal(zip, merged);
            var lines = server.Read();
            Assert.Equal(3, lines.Count(l => l.StartsWith("block t11 ")));
            Assert.Contains(lines, l => l.StartsWith("event back_service_callback_upload_start "));
            Assert.Contains(lines, l => l.StartsWith("event back_service_callback_upload_ing "));
            Assert.Contains(lines, l => l.StartsWith("event back_service_callback_upload_suceess "));

            // The type 12 task succeeds with null data, and nothing is stored for it.
            Assert.True((bool)results[1]["isOk"]);
            Assert.Equal(JTokenType.Null, results[1]["data"].Type);
            Assert.False(Directory.Exists(Path.Combine(server.StorePath, "t12")));

            Assert.False((bool)results[2]["isOk"]);
            // The missing zip fails before any block or merge request reaches the server.
            Assert.DoesNotContain(lines, l => l.StartsWith("block tmissing ") || l.StartsWith("merged tmissing "));
        }

        [Fact]
        public void TasksAreOnlyThoseOfThisClient()
        {
            var result = MicroCloudApi.QueryLvmUploadTask(CloudServerFixture.Url, "c1", "u1", TransModelService.Instance.GenerateClientNo());

            Assert.True(result.ReadIsOk());
            // tother is absent because its client number differs from this machine's.
            Assert.Equal(new[] { "t11", "t12", "tmissing" }, ((JArray)result.data).Select(t => (string)t["taskId"]));
        }

        [Fact]
        public void CallApiWhereNothingListensIsARequestFail()
        {
            var result = MicroCloudApi.CallApi("http://127.0.0.1:9/nothing", new Dictionary<string, string> { { "a", "b c" } });

            Assert.False(result.ReadIsOk());
            // Query parameters are URL-encoded, so the space becomes %20, and the full URL is kept
            // on the failed result.
            Assert.Equal("http://127.0.0.1:9/nothing?a=b%20c", result.url);
        }
    }
}
