// Stand-in for Unity's UnityEngine.Networking download and upload handlers: the bytes of a real HTTP exchange.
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
    }

    public class UploadHandler : IDisposable
    {
        internal byte[] m_Data;
        public byte[] data => m_Data;
        public string contentType { get; set; }
        /// <summary>
        /// This stub always reports 1, even before the request is sent, while Unity's UploadHandler
        /// reports the real upload progress.
        /// </summary>
        public float progress => 1f;
        public virtual void Dispose() { }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { m_Data = data; }
    }

}
