/*
 * Request body for changing the logged-in user's own password: the session fields plus the current
 * and new password.
 */
using UnityEngine;

namespace Data.Json
{
    public class ChangePasswordRequest : JsonRequest
    {
        [SerializeField] private string currentPassword;
        [SerializeField] private string newPassword;

        public ChangePasswordRequest(string currentPassword, string newPassword)
        {
            this.currentPassword = currentPassword;
            this.newPassword = newPassword;
        }
    }
}
