// Stand-in for Unity's UnityEngine.WWW: a yieldable wrapper over UnityWebRequest doing real HTTP.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine.Networking;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly UnityWebRequest m_Request;

        public WWW(string url)
        {
            m_Request = UnityWebRequest.Get(url);
            m_Request.SendWebRequest();
        }
        public WWW(string url, WWWForm form)
        {
            m_Request = UnityWebRequest.Post(url, form);
            m_Request.SendWebRequest();
        }
        public WWW(string url, byte[] postData) : this(url, postData, new Dictionary<string, string>()) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            m_Request = new UnityWebRequest(url, postData == null ? UnityWebRequest.kHttpVerbGET : UnityWebRequest.kHttpVerbPOST, new DownloadHandlerBuffer(), postData == null ? null : new UploadHandlerRaw(postData));
            if (headers != null) foreach (var h in headers) m_Request.SetRequestHeader(h.Key, h.Value);
            m_Request.SendWebRequest();
        }

        public override bool keepWaiting => !m_Request.isDone;
        public bool isDone => m_Request.isDone;
        public float progress => m_Request.downloadProgress;
        public float uploadProgress => m_Request.uploadProgress;
        public string url => m_Request.url;
        public string error => m_Request.isDone ? m_Request.error : null;
        /// <summary>
        /// Before the request is done, this gives an empty array. Unity's WWW also gives one then,
        /// but first logs an error; for a file URL it waits for the load to finish instead.
        /// </summary>
        public byte[] bytes => m_Request.isDone ? m_Request.downloadHandler.data ?? new byte[0] : new byte[0];
        public string text => m_Request.isDone ? m_Request.downloadHandler.text ?? "" : "";
        public Texture2D texture { get { var t = new Texture2D(2, 2); t.LoadImage(bytes); return t; } }
        public void Dispose() => m_Request.Dispose();

        public static string EscapeURL(string s) => UnityWebRequest.EscapeURL(s);
        public static string EscapeURL(string s, Encoding e) => UnityWebRequest.EscapeURL(s, e);
        public static string UnEscapeURL(string s) => UnityWebRequest.UnEscapeURL(s);
    }
}
