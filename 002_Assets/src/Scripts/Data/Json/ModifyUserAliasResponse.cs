/*
 * Reply to an alias change, giving back an id and a name. A failed parse gives id 0 and a null
 * name.
 */
using System;

namespace Data.Json
{
    [Serializable]
    public class ModifyUserAliasResponse : JsonResponse
    {
        public uint id;
        public string name;

        public static new ModifyUserAliasResponse FromJson(string json)
        {
            return FromJson<ModifyUserAliasResponse>(json);
        }
    }
}
