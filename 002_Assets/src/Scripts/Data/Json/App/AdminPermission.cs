using System;

namespace Data.Json.App
{
    // Label and state of one permission toggle on the admin screens; PermissionIndex is the toggle's
    // index (its bit is 1 << PermissionIndex) in the list that PermissionType names.
    [Serializable]
    public class AdminPermission
    {
        public enum Type
        {
            Stufe,
            TabAccess,
            WriteAccess
        }

        public Type PermissionType;
        public uint PermissionIndex;
        public string DisplayName;
        public bool Visible;
        public bool Interactable;
    }
}
