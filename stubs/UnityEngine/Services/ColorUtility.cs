// Stand-in of the Unity engine: UnityEngine.ColorUtility, colours as HTML strings.
using System.Globalization;

namespace UnityEngine
{
    public class ColorUtility
    {
        /// <summary>"RRGGBBAA" in upper-case hex.</summary>
        public static string ToHtmlStringRGBA(Color color)
        {
            Color32 c = color;
            return c.r.ToString("X2") + c.g.ToString("X2") + c.b.ToString("X2") + c.a.ToString("X2");
        }

        /// <summary>Reads "#RGB", "#RGBA", "#RRGGBB" or "#RRGGBBAA"; false (and clear) otherwise.</summary>
        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = new Color(0f, 0f, 0f, 0f);
            // Only the '#' hex forms are read in this stub; Unity's TryParseHtmlString also
            // accepts colour names such as red or white without a '#'.
            if (string.IsNullOrEmpty(htmlString) || htmlString[0] != '#')
                return false;
            string hex = htmlString.Substring(1);
            if (hex.Length == 3 || hex.Length == 4)
            {
                string doubled = "";
                foreach (char ch in hex)
                    doubled += new string(ch, 2);
                hex = doubled;
            }
            if (hex.Length == 6)
                hex += "FF";
            if (hex.Length != 8 || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint value))
                return false;
            color = new Color32((byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value);
            return true;
        }
    }
}
