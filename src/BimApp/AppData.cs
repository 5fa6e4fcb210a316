namespace RenreVia.BimApp
{
    public class AppData
    {
        public static string token = "";

        private static string localHttpRenreViaServerUrl;
        /// <summary>
        /// 本地RenreVia服务器Http地址
        /// </summary>
        public static string LocalRenreViaHttpServerUrl
        {
            get
            {
                // The address is filled in on first read and then reused.
                if (string.IsNullOrEmpty(localHttpRenreViaServerUrl))
                {
                    // The service is reached on the loopback address at port 51888, under the
                    // RenreVia path.
                    localHttpRenreViaServerUrl = "http://127.0.0.1:51888/RenreVia";
                }
                return localHttpRenreViaServerUrl;
            }
        }
    }
}
