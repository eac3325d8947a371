// Stand-in for UnityEngine.WWWForm: fields and files for UnityWebRequest.Post, sent as
// multipart/form-data once binary data is added, as application/x-www-form-urlencoded otherwise.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class WWWForm
    {
        readonly List<(string name, byte[] value, string fileName, string mimeType)> parts =
            new List<(string, byte[], string, string)>();
        readonly string boundary = "UnityStandIn" + Guid.NewGuid().ToString("N");
        bool multipart;

        public void AddField(string fieldName, string value) =>
            parts.Add((fieldName, Encoding.UTF8.GetBytes(value ?? ""), null, null));

        public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
        {
            multipart = true;
            // Unlike Unity, which gives PNG contents a .png file name and the image/png type by
            // default, this stub always defaults to fieldName.dat and application/octet-stream.
            parts.Add((fieldName, contents ?? new byte[0], fileName ?? fieldName + ".dat", mimeType ?? "application/octet-stream"));
        }

        internal string contentType => multipart ? "multipart/form-data; boundary=" + boundary : "application/x-www-form-urlencoded";

        internal byte[] data
        {
            get
            {
                var body = new MemoryStream();
                void Write(string s) { byte[] b = Encoding.UTF8.GetBytes(s); body.Write(b, 0, b.Length); }
                for (int i = 0; i < parts.Count; i++)
                {
                    var (name, value, fileName, mimeType) = parts[i];
                    if (!multipart)
                    {
                        Write((i > 0 ? "&" : "") + Uri.EscapeDataString(name) + "=" + Uri.EscapeDataString(Encoding.UTF8.GetString(value)));
                        continue;
                    }
                    Write($"--{boundary}\r\nContent-Type: {mimeType ?? "text/plain; charset=utf-8"}\r\n");
                    Write($"Content-Disposition: form-data; name=\"{name}\"" + (fileName != null ? $"; filename=\"{fileName}\"" : "") + "\r\n\r\n");
                    body.Write(value, 0, value.Length);
                    Write("\r\n");
                }
                if (multipart) Write($"--{boundary}--\r\n");
                return body.ToArray();
            }
        }
    }
}
