// Stand-in for Unity's UnityEngine.Networking download/upload/certificate handlers: the bytes of a real HTTP exchange.
using System;
using System.Text;

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        internal byte[] m_Data;
        internal volatile bool m_IsDone;
        public byte[] data => GetData();
        public string text => GetText();
        public bool isDone => m_IsDone;
        protected virtual byte[] GetData() => m_Data;
        protected virtual string GetText()
        {
            byte[] d = GetData();
            if (d == null) return null;
            int skip = d.Length >= 3 && d[0] == 0xEF && d[1] == 0xBB && d[2] == 0xBF ? 3 : 0;
            return Encoding.UTF8.GetString(d, skip, d.Length - skip);
        }
        internal virtual void Receive(byte[] bytes) { m_Data = bytes; m_IsDone = true; }
        public virtual void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
        public static string GetContent(UnityWebRequest www) => www.downloadHandler?.text;
    }

    public sealed class DownloadHandlerFile : DownloadHandler
    {
        readonly string m_Path;
        public DownloadHandlerFile(string path) { m_Path = path; }
        public bool removeFileOnAbort { get; set; }
        internal override void Receive(byte[] bytes)
        {
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(m_Path)));
            System.IO.File.WriteAllBytes(m_Path, bytes);
            m_IsDone = true;
        }
        protected override byte[] GetData() => throw new NotSupportedException("Raw data access is not supported");
    }

    public class UploadHandler : IDisposable
    {
        internal byte[] m_Data;
        public byte[] data => m_Data;
        public string contentType { get; set; }
        public float progress => 1f;
        public virtual void Dispose() { }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { m_Data = data; }
    }

    public class CertificateHandler : IDisposable
    {
        protected internal virtual bool ValidateCertificate(byte[] certificateData) => false;
        public void Dispose() { }
    }
}
