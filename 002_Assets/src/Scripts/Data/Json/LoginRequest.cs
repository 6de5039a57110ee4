/*
 * Login body: either a user name and password, or a saved user id and session token.
 */
using UnityEngine;

namespace Data.Json
{
    public class LoginRequest : JsonRequest
    {
        [SerializeField] private string userName;
        [SerializeField] private string password;

        public LoginRequest(string userName, string password)
        {
            this.userName = userName;
            this.password = password;
        }

        // Resumes a saved session (UserProfile.GetSavedLoginCredentials)
        public LoginRequest(uint userID, string sessionToken)
        {
            // Overwrites the values the base constructor copied from the current user; aliasID and
            // currentOrgID keep those copied values.
            this.userID = userID;
            this.sessionToken = sessionToken;
        }
    }
}
