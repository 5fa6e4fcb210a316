using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;

namespace RenreVia.Utility
{
    public class HttpUtil
    {
        /// <summary>
        /// Gives k=v&amp;k2=v2 with keys and values URL-encoded.
        /// </summary>
        public static string ParseParametersToString(Dictionary<String, String> parameters)
        {
            return string.Join("&", parameters.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? "")));
        }

        /// <summary>
        /// Posts the parameters as a form and returns the response body. A network error throws.
        /// </summary>
        public static string HttpPost(string url, Dictionary<String, String> parameters)
        {
            using (var client = new WebClient())
            {
                client.Encoding = Encoding.UTF8;
                client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                return client.UploadString(url, ParseParametersToString(parameters));
            }
        }
    }
}
