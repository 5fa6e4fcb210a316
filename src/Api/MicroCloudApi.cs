/*
 * Wraps HTTP calls from the client to a server API whose base address arrives as tomcatUrl, and
 * turns each response into a ResultEntity. CallApi posts a form and never returns null: the result
 * is marked failed when the request throws or the body does not deserialize, and its url is set to
 * the address plus query string for logging. To upload a task's zip file, the task-level
 * CloudBdipUpoadTaskModelFileBlock splits it into 3 MiB blocks and sends each through the
 * per-block overload. It raises TransModelService callbacks for start, progress and success, then
 * calls the merge endpoint to join the blocks. The class has no fields, so upload progress is kept
 * only in the task entity's countSuccess.
 */
using System;
using System.Collections.Generic;

using RenreVia.Commons;
using RenreVia.Entity;
using RenreVia.Service;
using RenreVia.Utility;

namespace RenreVia.Api
{
    public class MicroCloudApi
    {
        /// <summary>
        /// 获取数据库中已注册在本地客户端的框模型上传任务
        /// </summary>
        /// <returns></returns>
        public static ResultEntity QueryLvmUploadTask(string tomcatUrl,string corpId,string userid,string clientNo)
        {
            // The endpoint path is appended directly, so tomcatUrl must already end with its own
            // separator.
            var requestUrl = tomcatUrl + "modeluploadtask/uploadTaskListByCorpAndUser";
            Dictionary<String, String> bizObj = new Dictionary<string, string>();
            bizObj.Add("method", "");
            // Null ids are sent as empty strings, so every key is always present in the posted
            // form.
            bizObj.Add("corpId", corpId??"");
            bizObj.Add("userId", userid??"");//如果不运用渲染，人可以为null
            bizObj.Add("clientNo", clientNo??"");

            var cloudResult = CallApi(requestUrl, bizObj);
            return cloudResult;
        }


        /// <summary>
        /// 使用post方式调用API
        /// </summary>
        /// <param name="url"></param>
        /// <param name="parameters"></param>
        /// <param name="getOrPost">get or post</param>
        /// <returns></returns>
        public static ResultEntity CallApi(string url, Dictionary<String, String> parameters, bool getOrPost = true)
        {
            // Forwards with toJson set to true, so the response body is always deserialized into a
            // ResultEntity.
            return CallApi(url, parameters, true, getOrPost);
        }
        /// <summary>
        /// 使用post方式调用API
        /// </summary>
        /// <param name="url"></param>
        /// <param name="parameters"></param>
        /// <param name="toJson"></param>
        /// <param name="getOrPost">get or post</param>
        /// <returns></returns>
        public static ResultEntity CallApi(string url, Dictionary<String, String> parameters, bool toJson, bool getOrPost = true)
        {
            // A null dictionary becomes an empty one, so the string builder and the post below
            // always get a usable collection.
            if (parameters == null)
            {
                parameters = new Dictionary<string, string>();
            }
            var param = HttpUtil.ParseParametersToString(parameters);
            // Only used for logging and for the url field of the result; the parameters themselves
            // are sent in the post body.
            var logUrl = url + "?" + param;

            string result = null;
            ResultEntity obj = null;

            try
            {

                result = HttpUtil.HttpPost(url, parameters);
                // With toJson false the raw response text is wrapped as data in a result already
                // marked ok, without inspecting the body.
                if (toJson)
                    obj = JsonHelper.Deserialize<ResultEntity>(result);
                else
                {
                    obj = new ResultEntity();
                    obj.LetIsOk(true);
                    obj.data = result;
                }
            }
            catch (Exception e)
            {
                // The exception is logged and swallowed, and obj stays null so that the check
                // below turns it into a failure.
                DateTime dtime = DateTime.Now;
                LogService.HttpRequest("Http请求异常：" + logUrl + "；错误信息：" + e.Message + "-----" + e.StackTrace + "；请求时间：" + dtime);
            }
            // Covers both a thrown request and a deserializer that returned null, so callers can
            // call ReadIsOk without a null check.
            if (obj == null)
            {
                obj = new ResultEntity();
                obj.LetRequestFail();
            }
            obj.url = logUrl;
            return obj;
        }

        /// <summary>
        /// Returns ok only when every block was accepted; data holds the merge response's id, or an
        /// empty string when no merge succeeded.
        /// </summary>
        public static ResultEntity CloudBdipUpoadTaskModelFileBlock(string fileDataName, UploadTaskEntity one, string userid, string clientNo, string taskid, string basePath, string tomcatUrl)
        {
            ResultEntity uploadResult = new ResultEntity();
            // Tasks that are not upload type 11, or are already complete, are reported as ok
            // without sending any request.
            if (!one.ReadIsUploadType11() || one.ReadUploadCompleted())
            {
                uploadResult.LetIsOk(true);
                return uploadResult;
            }

            var requestUrl = tomcatUrl + "modeluploadtaskv2/upload";

            var fullPath = one.ReadZipModelFileFullPath(basePath);
            var fileName = one.ReadZipModelFileName(basePath);


            long fileSize = FileAccessHelper.GetFileSize(fullPath);
            // The block size is 3 × 1024 × 1024 bytes. A 7,000,000-byte file gives 7000000 /
            // 3145728 ≈ 2.23, rounded up to 3 blocks, and the last block carries 708,544 bytes.
            long blockSize = 3145728;
            //最大3M，防止网络或者http长度限制原因。
            double exactBlockCount = fileSize * 1.0 / blockSize;
            int blockCount = (int)Math.Ceiling(exactBlockCount);


            var currentTime = DateTime.Now;
            // An empty file gives zero blocks. The case is only logged: the loop then runs no
            // times and the final result is not ok.
            if(blockCount<=0)
            {
                LogService.HttpRequest("分块数异常："+ blockCount +
                    "taskid：" + taskid + "；用户ID：" + userid +
                   "本地模型路径：" + fullPath + "触发时间：" + currentTime);
            }
            

            TransModelService.Instance.OnClickMouseInvoke(EventCodeDefine.后台服务_回调_开始上传, one, null, null);
            //开始一块一块的上传
            ResultEntity subResult;
            //循环调用上传
            int success = 0;
            for (int i = 0; i < blockCount; i++)
            {
                // A failed block is not retried. The loop carries on with the next index, so the
                // final success count can be lower than blockCount.
                subResult = CloudBdipUpoadTaskModelFileBlock(requestUrl, taskid, fileDataName, fileName, fullPath, i, blockSize);
                if (subResult != null && subResult.ReadIsOk())
                {
                    success++;
                    // countSuccess only ever rises. If a previous run left it at 5, this run fires
                    // no progress callback for its first four successes, and fires from the fifth
                    // onward.
                    if(success >= one.countSuccess)
                    {
                        one.countSuccess = success;
                        TransModelService.Instance.OnClickMouseInvoke(EventCodeDefine.后台服务_回调_上传中, one, null, null);
                    }
                }
            }

            //如果上传成功
            string uploadSuccessDataId = "";
            // Whether to merge is decided by the task entity's own completion check, not by
            // comparing success with blockCount here.
            if (one.ReadUploadCompletedExcludeSourceFile())
            {
                // blockCount is sent as the total, so the server joins indices 0 to blockCount −
                // 1.
                subResult = CloudBdipMergeTaskModelFileByBlock(tomcatUrl, taskid, fileName, blockCount);
                if (subResult.ReadIsOk())
                {
                    TransModelService.Instance.OnClickMouseInvoke(EventCodeDefine.后台服务_回调_上传成功, one, null, null);

                    uploadSuccessDataId = subResult.data.ToString();
                }
            }


            // The ok flag depends only on the block count; the merge outcome shows only through
            // data being empty or holding an id.
            uploadResult.LetIsOk(blockCount > 0 && blockCount == success);
            uploadResult.data = uploadSuccessDataId;

            return uploadResult;
        }

        /// <summary>
        /// Sends one block as a multipart upload. The file bytes go under the field named by
        /// fileDataName, alongside the task id, file name, index and an MD5 of the block.
        /// </summary>
        public static ResultEntity CloudBdipUpoadTaskModelFileBlock(string uploadServerApiUrl, string taskid, string fileDataName, string fileName, string fullPath, long fileIndex, long blockSize)
        {
            var beginTime = DateTime.Now;
            ResultEntity obj = null;

            try
            {
                byte[] taskFileChunkUploadedData = FileAccessHelper.ReadFileByte(fullPath, fileIndex, blockSize);
                var blockMd5 = FileAccessHelper.GetMd5HashFromByteArray(taskFileChunkUploadedData);

                string contentType = "application/x-www-form-urlencoded";
                HttpUpload action = new HttpUpload();
                action.SetFieldValue("taskId", taskid);
                action.SetFieldValue("name", fileName);
                action.SetFieldValue("fileIndex", $"{fileIndex}");
                // A null hash is sent as an empty field rather than leaving the field out.
                action.SetFieldValue("fileIndexCode", blockMd5 == null ? string.Empty : blockMd5);
                action.SetFieldValue(fileDataName, fileName, contentType, taskFileChunkUploadedData);


                string result = null;
                action.Upload(uploadServerApiUrl, out result);

                // An unparsable or empty response becomes a failed result instead of null.
                obj = JsonHelper.Deserialize<ResultEntity>(result);
                if (obj == null)
                {
                    obj = new ResultEntity();
                    obj.LetRequestFail();
                }

                LogService.HttpRequest("模型分块上传--Http请求：" + uploadServerApiUrl + "响应成功：" + result + "请求时间：" + beginTime);
            }
            catch (Exception e)
            {
                LogService.HttpRequest("模型分块上传---Http请求：" + uploadServerApiUrl + "响应错误：" + e.Message + "-----" + e.StackTrace + "请求时间：" + beginTime);
                obj = new ResultEntity();
                obj.LetRequestFail();
            }
            return obj;
        }


        /// <summary>
        /// Asks the server to join the uploaded blocks, sending the fixed values clientType 1 and
        /// fileType 0. It reports errors the same way as the block upload and never returns null.
        /// </summary>
        public static ResultEntity CloudBdipMergeTaskModelFileByBlock(string tomcatUrl,string taskId, string originFileName, int total)
        {
            var url = tomcatUrl + "modeluploadtaskv2/merge";
            ResultEntity obj = null;
            DateTime beginTime = DateTime.Now;
            try
            {
                HttpUpload action = new HttpUpload();
                action.SetFieldValue("taskId", taskId);
                action.SetFieldValue("name", originFileName);
                action.SetFieldValue("total", $"{total}");
                action.SetFieldValue("clientType", "1");
                action.SetFieldValue("fileType", "0");
                

                string result = null;
                action.Upload(url, out result);

                obj = JsonHelper.Deserialize<ResultEntity>(result);
                if (obj == null)
                {
                    obj = new ResultEntity();
                    obj.LetRequestFail();
                }

                LogService.HttpRequest("模型merge---Http请求：" + url + "响应成功：" + result + "主机：请求时间：" + beginTime);
            }
            catch (Exception e)
            {
                LogService.HttpRequest("模型merge---Http请求：" + url + "响应错误：" + e.Message + "-----" + e.StackTrace + "请求时间：" + beginTime);
                obj = new ResultEntity();
                obj.LetRequestFail();
            }
            return obj;
        }
    }
}
