/*
 * Base of every request body: ToJson writes the subclass's serialized fields together with these
 * session fields through JsonUtility.
 */
using Data.User;
using UnityEngine;

namespace Data.Json
{
    public class JsonRequest
    {
        // The session the server checks; names must not repeat in a subclass.
        [SerializeField] protected uint userID;
        [SerializeField] protected string sessionToken;
        [SerializeField] private uint aliasID;
        [SerializeField] private uint currentOrgID;

        public JsonRequest()
        {
            // Runs before every subclass constructor, so UserProfile.currentUser must exist before
            // any request is built.
            userID = UserProfile.currentUser.userID;
            sessionToken = UserProfile.currentUser.sessionToken;
            aliasID = UserProfile.currentUser.aliasID;
            currentOrgID = UserProfile.currentUser.orgID;
        }

        public string ToJson()
        {
            return JsonUtility.ToJson(this);
        }
    }
}
