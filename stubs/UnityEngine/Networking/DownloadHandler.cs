// Stand-in of the Unity engine: UnityEngine.Networking.DownloadHandler, the received body.
using System;
using System.Text;

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        internal byte[] m_Data;

        public byte[] data => m_Data;

        /// <summary>The body as UTF-8 text.</summary>
        public string text => m_Data == null ? "" : Encoding.UTF8.GetString(m_Data);

        public void Dispose() { }
    }
}
