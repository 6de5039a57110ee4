// Helper of the Unity engine stand-in (not Unity API): number formatting as Unity's ToString does it.
using System.Globalization;
using System.Linq;

namespace UnityStandIn
{
    internal static class Format
    {
        /// <summary>"(1.00, 2.00)": fixed decimals, invariant culture, as Unity prints vectors and colours.</summary>
        internal static string Floats(int decimals, params float[] values)
        {
            return "(" + string.Join(", ", values.Select(v => v.ToString("F" + decimals, CultureInfo.InvariantCulture))) + ")";
        }
    }
}
