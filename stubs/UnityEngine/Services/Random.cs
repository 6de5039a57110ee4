// Stand-in of the Unity engine: UnityEngine.Random.
namespace UnityEngine
{
    public static class Random
    {
        static readonly System.Random s_Random = new System.Random();

        /// <summary>An int from min (included) to max (excluded).</summary>
        public static int Range(int minInclusive, int maxExclusive)
        {
            return maxExclusive <= minInclusive ? minInclusive : s_Random.Next(minInclusive, maxExclusive);
        }
    }
}
