/*
 * Holds the string codes for callback events a background service raises as an upload starts,
 * continues and succeeds.
 */
namespace RenreVia.Commons
{
    public class EventCodeDefine
    {
        public const string 后台服务_回调_开始上传 = "back_service_callback_upload_start";

        public const string 后台服务_回调_上传中 = "back_service_callback_upload_ing";
        
        public const string 后台服务_回调_上传成功 = "back_service_callback_upload_suceess";
    }
}
