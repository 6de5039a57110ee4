/*
 * Holds the login reply: ids, the stufe, tabAccess and writeAccess masks, a version, a session
 * token, aliases and messages. It is parsed through the shared FromJson.
 */
using Data.User;

namespace Data.Json
{
    public class LoginResponse : JsonResponse
    {
        public static new LoginResponse FromJson(string json)
        {
            return FromJson<LoginResponse>(json);
        }

        public uint id;
        public uint orgID;
        public uint stufe;
        public uint tabAccess;
        public uint writeAccess;
        public string version;
        public string sessionToken;
        public string owner;
        public UserAlias[] aliases;
        public UserMessage[] messages;
    }
}
