/*
 * Holds the id and name of an organization listed in a supervisor reply.
 */
using System;

namespace Data.Json
{
    [Serializable]
    public sealed class SupervisorOrg
    {
        public uint id;
        public string name;
    }
}
