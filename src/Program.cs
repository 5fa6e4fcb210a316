/*
 * Picks a job from the first argument and the exact count of arguments after it, runs one service
 * or API call and prints what it returns, exiting with 0, or with 1 after printing the usage to
 * standard error when no command matches. The upload command chains two calls: it queries the task
 * list for this machine's client number, then sends each task through the block upload and prints
 * each result as JSON.
 */
using RenreVia.Api;
using RenreVia.Entity;
using RenreVia.Service;
using RenreVia.Utility;
using System;
using System.Collections.Generic;

namespace RenreVia
{
    /// <summary>
    /// The start: runs one job from the command line, in place of the desktop client, and prints
    /// its result.
    /// </summary>
    public class Program
    {
        private const string USAGE = "usage: RenreVia.exe dwg JOBS_JSON | nws JOBS_JSON | license | license-import FILE | license-dialog"
            + " | tasks TOMCAT_URL CORP_ID USER_ID | upload TOMCAT_URL CORP_ID USER_ID BASE_PATH";

        [STAThread]
        public static int Main(string[] args)
        {
            // With no arguments command is empty and count is -1, so only the usage branch
            // matches.
            string command = args.Length > 0 ? args[0] : "";
            int count = args.Length - 1;
            if (command == "dwg" && count == 1)
            {
                Console.WriteLine(new DwgModelService().StartExport(args[1]).Result);
            }
            else if (command == "nws" && count == 1)
            {
                Console.WriteLine(new NwsModelService().ExportNwsSvf(args[1]).Result);
            }
            else if (command == "license" && count == 0)
            {
                Console.WriteLine(new DwgModelService().LoadAuthorLicenseInfo(null).Result);
            }
            else if (command == "license-import" && count == 1)
            {
                Console.WriteLine(new DwgModelService().exportLicenseInfo(args[1]).Result);
            }
            else if (command == "license-dialog" && count == 0)
            {
                DwgModelService.ShowLicenseDialog();
            }
            else if (command == "tasks" && count == 3)
            {
                Console.WriteLine(JsonHelper.ConvertToJson(MicroCloudApi.QueryLvmUploadTask(args[1], args[2], args[3], TransModelService.Instance.GenerateClientNo())));
            }
            else if (command == "upload" && count == 4)
            {
                string clientNo = TransModelService.Instance.GenerateClientNo();
                ResultEntity tasks = MicroCloudApi.QueryLvmUploadTask(args[1], args[2], args[3], clientNo);
                // data arrives as an untyped object, so it is serialized and read back to get
                // typed tasks; null data gives an empty list, and the command then prints nothing
                // yet exits with 0.
                var list = tasks.data == null ? new List<UploadTaskEntity>()
                    : JsonHelper.Deserialize<List<UploadTaskEntity>>(JsonHelper.ConvertToJson(tasks.data));
                foreach (var task in list)
                {
                    // The task's id is passed both inside task and on its own.
                    ResultEntity result = MicroCloudApi.CloudBdipUpoadTaskModelFileBlock("file", task, args[3], clientNo, task.taskId, args[4], args[1]);
                    Console.WriteLine(JsonHelper.ConvertToJson(result));
                }
            }
            else
            {
                Console.Error.WriteLine(USAGE);
                return 1;
            }
            return 0;
        }
    }
}
