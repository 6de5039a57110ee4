/*
 * Parses a JSON reply that holds a list of users. Each user carries three unsigned bit masks
 * (stufe, tabAccess, writeAccess) and a list of aliases. Callers can test or change single flags
 * in those masks. FromJson passes the text to the shared generic parser, so a reply that fails to
 * parse gives an instance whose users list is empty.
 */
using System;
using System.Collections.Generic;
using Data.User;

namespace Data.Json
{
    [Serializable]
    public class AdminDataResponse : JsonResponse
    {
        public List<User> users = new List<User>();

        public static new AdminDataResponse FromJson(string json)
        {
            return FromJson<AdminDataResponse>(json);
        }

        [Serializable]
        public sealed class User {
            public uint id;
            public string userName;
            public uint stufe;
            public uint tabAccess;
            public uint writeAccess;
            public List<UserAlias> aliases;

            /// <summary>
            /// True only when every bit of the permission is set in stufe. For example, stufe
            /// 0b0110 with a permission of 0b0010 gives 0b0010, which is true, while a permission
            /// of 0b1001 gives 0, which is false. A permission value of 0 always returns true.
            /// </summary>
            public bool HasPermission(UserPermission permission)
            {
                return (stufe & (uint)permission) == (uint)permission;
            }
            /// <summary>
            /// Does the same bit test as HasPermission, but on the tabAccess mask.
            /// </summary>
            public bool HasTabAccess(TabPermission permission)
            {
                return (tabAccess & (uint)permission) == (uint)permission;
            }
            public bool HasWriteAccess(WritePermission permission)
            {
                return (writeAccess & (uint)permission) == (uint)permission;
            }

            /// <summary>
            /// Setting ORs the permission's bits in, and clearing ANDs with their complement. Only
            /// those bits change, and a repeated call leaves the mask as it was.
            /// </summary>
            public void SetPermission(UserPermission permission, bool isSet)
            {
                if (isSet)
                {
                    stufe |= (uint)permission;
                }
                else
                {
                    stufe &= ~(uint)permission;
                }
            }
            /// <summary>
            /// Updates tabAccess in the same way SetPermission updates stufe.
            /// </summary>
            public void SetTabAccess(TabPermission permission, bool isSet)
            {
                if (isSet)
                {
                    tabAccess |= (uint)permission;
                }
                else
                {
                    tabAccess &= ~(uint)permission;
                }
            }
            public void SetWriteAccess(WritePermission permission, bool isSet)
            {
                if (isSet)
                {
                    writeAccess |= (uint)permission;
                }
                else
                {
                    writeAccess &= ~(uint)permission;
                }
            }
        }
    }
}
