/*
 * Holds the id and name of a user alias, as used in the login and admin user replies.
 */
using System;

namespace Data.Json
{
    [Serializable]
    public sealed class UserAlias
    {
        public uint id;
        public string name;
    }
}
