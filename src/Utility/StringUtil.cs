using System;

namespace RenreVia.Utility
{
    public class StringUtil
    {
        /// <summary>
        /// A new GUID of 32 hex digits on each read.
        /// </summary>
        public static string FileNameGuid
        {
            get { return Guid.NewGuid().ToString("N"); }
        }

        /// <summary>
        /// USERID_GUID, with ".zip" when withExtension is true.
        /// </summary>
        public static string BuildSvfZipFileName(string guid, string userId, bool withExtension)
        {
            return userId + "_" + guid + (withExtension ? ".zip" : "");
        }
    }
}
