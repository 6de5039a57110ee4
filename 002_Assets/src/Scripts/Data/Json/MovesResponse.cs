/*
 * Parses current and previous totals from a reply. Totals is an empty serializable class declared
 * alongside it.
 */
using System;

namespace Data.Json
{
    [Serializable]
    public class MovesResponse : JsonResponse {

        public int currentTotal;
        public int previousTotal;

        public static new MovesResponse FromJson(string json)
        {
            return FromJson<MovesResponse>(json);
        }
    }

    [Serializable]
    public class Totals {}
}
