using UnityEngine;

namespace Data.Json
{
    public class ModifyUserAliasRequest : JsonRequest
    {
        [SerializeField] private uint targetUserID;
        [SerializeField] private uint targetAliasID;
        [SerializeField] private string aliasName;

        // (targetUserID, 0, name) adds an alias; (0, aliasID, name) renames or deletes one
        public ModifyUserAliasRequest(uint targetUserID, uint targetAliasID, string aliasName)
        {
            this.targetUserID = targetUserID;
            this.targetAliasID = targetAliasID;
            this.aliasName = aliasName;
        }
    }
}
