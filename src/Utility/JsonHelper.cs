/*
 * Wraps Newtonsoft.Json with the library's default settings; Deserialize gives null for the JSON
 * literal null.
 */
using Newtonsoft.Json;

namespace RenreVia.Utility
{
    public class JsonHelper
    {
        public static T Deserialize<T>(string text)
        {
            return JsonConvert.DeserializeObject<T>(text);
        }

        public static string ConvertToJson(object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }
    }
}
