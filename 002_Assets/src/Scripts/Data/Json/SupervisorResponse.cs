/*
 * Parses an array of supervisor orgs. The array has no initializer, so the fallback instance from
 * a failed parse leaves it null.
 */
using System;

namespace Data.Json
{
    [Serializable]
    public class SupervisorResponse : JsonResponse
    {
        public SupervisorOrg[] orgs;

        public static new SupervisorResponse FromJson(string json)
        {
            return FromJson<SupervisorResponse>(json);
        }
    }
}
