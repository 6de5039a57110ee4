/*
 * Request body that sets a user's three permission masks; the flag enums go out as plain uint bit
 * masks.
 */
using Data.User;
using UnityEngine;

namespace Data.Json
{
    public class ModifyUserPermissionRequest : JsonRequest
    {
        [SerializeField] private uint targetUserID;
        [SerializeField] private uint stufe;
        [SerializeField] private uint tabAccess;
        [SerializeField] private uint writeAccess;

        public ModifyUserPermissionRequest(uint targetUserID, UserPermission stufe, TabPermission tabAccess, WritePermission writeAccess)
        {
            this.targetUserID = targetUserID;
            // The cast keeps the bits as they are: for example, flags 1 and 4 set give 5.
            this.stufe = (uint)stufe;
            this.tabAccess = (uint)tabAccess;
            this.writeAccess = (uint)writeAccess;
        }
    }
}
