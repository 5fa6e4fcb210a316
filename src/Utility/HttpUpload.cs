/*
 * Builds one multipart body in memory: each SetFieldValue call appends a part framed by the
 * boundary, and Upload appends the closing delimiter and posts the whole buffer. All fields must
 * be set before Upload, since it closes the body.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace RenreVia.Utility
{
    /// <summary>
    /// Collects form fields and files, then posts them all as one multipart/form-data request.
    /// </summary>
    public class HttpUpload
    {
        /// <summary>
        /// A fresh GUID per instance keeps the boundary unlikely to occur inside field data; the
        /// same value goes into the Content-Type header.
        /// </summary>
        private readonly string boundary = "----RenreVia" + Guid.NewGuid().ToString("N");
        private readonly MemoryStream body = new MemoryStream();

        public void SetFieldValue(string name, string value)
        {
            Write("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + name + "\"\r\n\r\n" + value + "\r\n");
        }

        public void SetFieldValue(string name, string fileName, string contentType, byte[] bytes)
        {
            Write("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + name + "\"; filename=\"" + fileName + "\"\r\nContent-Type: " + contentType + "\r\n\r\n");
            // File bytes are copied raw, and the CRLF written after them ends the part's content
            // before the next delimiter.
            body.Write(bytes, 0, bytes.Length);
            Write("\r\n");
        }

        public void Upload(string url, out string result)
        {
            // The closing delimiter is the boundary followed by two hyphens.
            Write("--" + boundary + "--\r\n");
            using (var client = new WebClient())
            {
                client.Headers[HttpRequestHeader.ContentType] = "multipart/form-data; boundary=" + boundary;
                // WebClient throws a WebException on a failed request or an error status; a
                // successful response body is decoded as UTF-8.
                result = Encoding.UTF8.GetString(client.UploadData(url, "POST", body.ToArray()));
            }
        }

        private void Write(string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            body.Write(bytes, 0, bytes.Length);
        }
    }
}
