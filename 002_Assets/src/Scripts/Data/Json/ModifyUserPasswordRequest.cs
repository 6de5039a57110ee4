/*
 * Request body that sets a given user's password by id, alongside the requesting user's session
 * fields.
 */
using UnityEngine;

namespace Data.Json
{
    public class ModifyUserPasswordRequest : JsonRequest
    {
        [SerializeField] private uint targetUserID;
        [SerializeField] private string newPassword;

        public ModifyUserPasswordRequest(uint targetUserID, string newPassword)
        {
            this.targetUserID = targetUserID;
            this.newPassword = newPassword;
        }
    }
}
