// Stand-in of the Unity engine: the multipart form sections of UnityEngine.Networking.
using System.Text;

namespace UnityEngine.Networking
{
    public interface IMultipartFormSection
    {
        string sectionName { get; }
        byte[] sectionData { get; }
        string fileName { get; }
        string contentType { get; }
    }

    /// <summary>A file part of a multipart/form-data body.</summary>
    public class MultipartFormFileSection : IMultipartFormSection
    {
        readonly string m_Name;
        readonly byte[] m_Data;
        readonly string m_FileName;
        readonly string m_ContentType;

        public MultipartFormFileSection(string name, byte[] data, string fileName, string contentType)
        {
            m_Name = name;
            // Null or empty data is kept here; Unity throws ArgumentException for it.
            m_Data = data;
            m_FileName = fileName;
            m_ContentType = contentType ?? "application/octet-stream";
        }

        /// <summary>Text data, sent in the given encoding as text/plain.</summary>
        public MultipartFormFileSection(string name, string data, Encoding dataEncoding, string fileName)
            : this(name, (dataEncoding ?? Encoding.UTF8).GetBytes(data), fileName, "text/plain; charset=" + (dataEncoding ?? Encoding.UTF8).WebName)
        {
        }

        public string sectionName => m_Name;
        public byte[] sectionData => m_Data;
        public string fileName => m_FileName;
        public string contentType => m_ContentType;
    }
}
