// Stand-in of the Unity engine: UnityEngine.WWWForm, fields sent url-encoded by UnityWebRequest.Post.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public class WWWForm
    {
        readonly List<KeyValuePair<string, string>> m_Fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value)
        {
            m_Fields.Add(new KeyValuePair<string, string>(fieldName, value));
        }

        /// <summary>The body: application/x-www-form-urlencoded.</summary>
        public byte[] data
        {
            get
            {
                string body = string.Join("&", m_Fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value ?? "")));
                return Encoding.UTF8.GetBytes(body);
            }
        }
    }
}
