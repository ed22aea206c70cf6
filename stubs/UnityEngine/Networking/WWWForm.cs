// Stand-in for Unity's UnityEngine.WWWForm: builds a real url-encoded body, or multipart/form-data once binary data is added.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class WWWForm
    {
        readonly List<string> m_Names = new List<string>();
        readonly List<byte[]> m_Values = new List<byte[]>();
        readonly List<string> m_FileNames = new List<string>();
        readonly List<string> m_Types = new List<string>();
        readonly byte[] m_Boundary;
        bool m_Multipart;

        public WWWForm()
        {
            m_Boundary = Encoding.ASCII.GetBytes(Guid.NewGuid().ToString("N"));
        }

        public void AddField(string fieldName, string value) => AddField(fieldName, value, Encoding.UTF8);
        public void AddField(string fieldName, string value, Encoding e)
        {
            m_Names.Add(fieldName);
            m_Values.Add(e.GetBytes(value ?? ""));
            m_FileNames.Add(null);
            m_Types.Add("text/plain; charset=\"" + e.WebName + "\"");
        }
        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());
        public void AddBinaryData(string fieldName, byte[] contents) => AddBinaryData(fieldName, contents, null, null);
        public void AddBinaryData(string fieldName, byte[] contents, string fileName) => AddBinaryData(fieldName, contents, fileName, null);
        public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
        {
            m_Multipart = true;
            m_Names.Add(fieldName);
            m_Values.Add(contents ?? new byte[0]);
            m_FileNames.Add(fileName ?? "file.dat");
            m_Types.Add(mimeType ?? "application/octet-stream");
        }

        public Dictionary<string, string> headers
        {
            get
            {
                var h = new Dictionary<string, string>();
                h["Content-Type"] = m_Multipart ? "multipart/form-data; boundary=\"" + Encoding.ASCII.GetString(m_Boundary) + "\"" : "application/x-www-form-urlencoded";
                return h;
            }
        }

        public byte[] data
        {
            get
            {
                var ms = new MemoryStream();
                void W(string s) { byte[] b = Encoding.UTF8.GetBytes(s); ms.Write(b, 0, b.Length); }
                if (m_Multipart)
                {
                    string boundary = Encoding.ASCII.GetString(m_Boundary);
                    for (int i = 0; i < m_Names.Count; i++)
                    {
                        W("--" + boundary + "\r\n");
                        W("Content-Type: " + m_Types[i] + "\r\n");
                        W("Content-disposition: form-data; name=\"" + m_Names[i] + "\"");
                        if (m_FileNames[i] != null) W("; filename=\"" + m_FileNames[i] + "\"");
                        W("\r\n\r\n");
                        ms.Write(m_Values[i], 0, m_Values[i].Length);
                        W("\r\n");
                    }
                    W("--" + boundary + "--\r\n");
                }
                else
                {
                    for (int i = 0; i < m_Names.Count; i++)
                    {
                        if (i > 0) W("&");
                        // Each value is decoded back to text as UTF-8 before it is escaped. A
                        // field added with another encoding therefore comes out different from
                        // Unity, which escapes the stored bytes as they are.
                        W(Uri.EscapeDataString(m_Names[i]) + "=" + Uri.EscapeDataString(Encoding.UTF8.GetString(m_Values[i])));
                    }
                }
                return ms.ToArray();
            }
        }
    }
}
