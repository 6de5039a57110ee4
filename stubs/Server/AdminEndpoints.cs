// Replaces the app's PHP backend: the admin calls (admin/*.php) on the users of the admin's org, for
// callers holding the Admin permission.
using System.Text.Json.Nodes;
using static Server.Json;

namespace Server;

public static class AdminEndpoints
{
    const long Admin = 1 << 3;  // Data.User.UserPermission.Admin

    public static void Map(Api api)
    {
        var store = api.Store;

        Post("getAdminData.php", c => Ok(new JsonObject
        {
            ["users"] = Arr(Users(c).Select(u => new JsonObject
            {
                ["id"] = Num(u["id"]),
                ["userName"] = Str(u["userName"]),
                ["stufe"] = Num(u["stufe"]),
                ["tabAccess"] = Num(u["tabAccess"]),
                ["writeAccess"] = Num(u["writeAccess"]),
                ["aliases"] = Arr(Objs(u["aliases"])),
            })),
        }));

        // ModifyUserAliasRequest {targetUserID, targetAliasID, aliasName}
        Post("addAlias.php", c =>
        {
            var user = Users(c).FirstOrDefault(u => Num(u["id"]) == c.Req("targetUserID"));
            if (user == null)
            {
                return Error(2, "User not found.");
            }
            var alias = new JsonObject { ["id"] = store.NewId(), ["name"] = Str(c.Request["aliasName"]) };
            Json.Arr(user, "aliases").Add(alias);
            return Ok((JsonObject)alias.DeepClone());
        });

        Post("updateAlias.php", c => WithAlias(c, (aliases, alias) => alias["name"] = Str(c.Request["aliasName"])));

        Post("deleteAlias.php", c => WithAlias(c, (aliases, alias) => aliases.Remove(alias)));

        // ModifyUserPasswordRequest {targetUserID, newPassword}
        Post("setPassword.php", c =>
        {
            var user = Users(c).FirstOrDefault(u => Num(u["id"]) == c.Req("targetUserID"));
            if (user == null)
            {
                return Error(2, "User not found.");
            }
            user["password"] = Str(c.Request["newPassword"]);
            return Ok();
        });

        // ModifyUserPermissionRequest {targetUserID, stufe, tabAccess, writeAccess}: not oneself, the Admin
        // bit stays as it is, and an admin grants only bits they hold.
        Post("setPermission.php", c =>
        {
            var user = Users(c).FirstOrDefault(u => Num(u["id"]) == c.Req("targetUserID"));
            if (user == null || user == c.User)
            {
                return Error(2, "User not found.");
            }
            var masks = new[] { "stufe", "tabAccess", "writeAccess" };
            if (((c.Req("stufe") ^ Num(user["stufe"])) & Admin) != 0
                || masks.Any(m => (c.Req(m) & ~Num(user[m]) & ~Num(c.User[m])) != 0))
            {
                return Error(2, "Permission denied.");
            }
            foreach (var m in masks)
            {
                user[m] = c.Req(m);
            }
            return Ok();
        });

        void Post(string path, Func<Call, JsonObject> handler) =>
            api.Post("admin/" + path, c => c.Has("stufe", Admin) ? handler(c) : Error(2, "Permission denied."));

        IEnumerable<JsonObject> Users(Call c) => store.Users.OfType<JsonObject>().Where(u => Num(u["orgID"]) == Num(c.Org["id"]));

        JsonObject WithAlias(Call c, Action<JsonArray, JsonObject> change)
        {
            foreach (var aliases in Users(c).Select(u => Json.Arr(u, "aliases")))
            {
                if (Objs(aliases).FirstOrDefault(a => Num(a["id"]) == c.Req("targetAliasID")) is { } alias)
                {
                    change(aliases, alias);
                    return Ok();
                }
            }
            return Error(2, "Alias not found.");
        }
    }
}
