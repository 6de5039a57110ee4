// Replaces the app's PHP backend: log-in and session, app data, the user's profile (getUserData),
// preferences, messages, password, favourites, scheduled reports, dashboard counts, folders, crash reports.
using System.Globalization;
using System.Text.Json.Nodes;
using static Server.Json;

namespace Server;

/// <summary>
/// Registers the endpoints on Api, each a handler that takes a Call and returns a JSON object
/// finished by Ok or Error, run while Api.Post holds the store's lock. Login alone skips the
/// session check: a name (any case) and exact password get a new GUID token in Store.Sessions,
/// while a known token with its userID resumes; both return the user's unread messages without
/// their read flag. The rest read or change the caller's user or org JSON in place, replying with
/// deep copies. Favourites skip ids already held but fail past maxFavorites, and report updates
/// fail whole on any unknown id.
/// </summary>
public static class UserEndpoints
{
    public static void Map(Api api)
    {
        var store = api.Store;

        // LoginRequest: {userName, password}, or {userID, sessionToken} to resume a saved session.
        api.Post("login.php", c =>
        {
            JsonObject? user;
            var token = Str(c.Request["sessionToken"]);
            if (Str(c.Request["userName"]) != "")
            {
                user = store.Users.OfType<JsonObject>().FirstOrDefault(u =>
                    string.Equals(Str(u["userName"]), Str(c.Request["userName"]), StringComparison.OrdinalIgnoreCase)
                    && Str(u["password"]) == Str(c.Request["password"]));
                if (user == null)
                {
                    return Error(2, "Incorrect user name or password.");
                }
                token = Guid.NewGuid().ToString("N");
                store.Sessions[token] = (uint)Num(user["id"]);
            }
            else if (!store.Sessions.TryGetValue(token, out var userID) || userID != Num(c.Request["userID"])
                     || (user = store.User(userID)) == null)
            {
                return Error(2, "Session expired.");
            }

            var messages = Objs(user["messages"]).Where(m => !Bool(m["read"])).Select(m =>
            {
                var copy = (JsonObject)m.DeepClone();
                copy.Remove("read");
                return copy;
            });
            return Ok(new JsonObject
            {
                ["id"] = Num(user["id"]),
                ["orgID"] = Num(user["orgID"]),
                ["stufe"] = Num(user["stufe"]),
                ["tabAccess"] = Num(user["tabAccess"]),
                ["writeAccess"] = Num(user["writeAccess"]),
                ["version"] = Str(store.Root["clientVersion"]),
                ["sessionToken"] = token,
                ["owner"] = Str(store.Org((uint)Num(user["orgID"]))?["name"]),
                ["aliases"] = Arr(Objs(user["aliases"])),
                ["messages"] = Arr(messages),
            });
        }, session: false);

        api.Post("logout.php", c =>
        {
            store.Sessions.Remove(Str(c.Request["sessionToken"]));
            return Ok();
        });

        api.Post("getAppData.php", c => Ok((JsonObject)store.AppData.DeepClone()));

        // The orgs a supervisor may view; empty for everyone else.
        api.Post("getSupervisorOrgs.php", c => Ok(new JsonObject
        {
            ["orgs"] = Arr((c.User["supervisorOrgs"] as JsonArray ?? []).Select(id => store.Org((uint)Num(id)))
                .Where(o => o != null).Select(o => new JsonObject { ["id"] = Num(o!["id"]), ["name"] = Str(o["name"]) })),
        }));

        // GetUserDataRequest.dataToFetch: UserProfile.DataType bits.
        api.Post("getUserData.php", c =>
        {
            var bits = c.Req("dataToFetch");
            var reply = new JsonObject();
            if ((bits & 1) != 0) reply["userPrefs"] = c.User["userPrefs"]?.DeepClone();
            if ((bits & 2) != 0)
            {
                reply["facilities"] = Arr(c.List("facilities"));
                reply["facilityBackgroundMeta"] = Arr(c.List("facilityBackgroundMeta"));
            }
            if ((bits & 4) != 0) reply["obstacles"] = Arr(c.List("obstacles"));
            if ((bits & 8) != 0) reply["aircraft"] = Arr(c.List("aircraft"));
            if ((bits & 16) != 0) reply["reports"] = Arr(Json.Arr(c.User, "reports"));
            if ((bits & 32) != 0)
            {
                reply["towRecords"] = Arr(c.List("towRecords"));
                reply["aircraftEventRecords"] = Arr(c.List("aircraftEventRecords"));
            }
            if ((bits & 64) != 0) reply["aircraftTypeFavorites"] = Arr(Json.Arr(c.User, "aircraftTypeFavorites"));
            return Ok(reply);
        });

        api.Post("updatePrefs.php", c =>
        {
            c.User["userPrefs"] = c.Request["userPrefs"]?.DeepClone();
            return Ok();
        });

        // A message that denies login stays until an admin takes it away.
        api.Post("setMessageRead.php", c =>
        {
            foreach (var message in Objs(c.User["messages"]).Where(m => Num(m["id"]) == c.Req("messageID") && !Bool(m["denyLogin"])))
            {
                message["read"] = true;
            }
            return Ok();
        });

        api.Post("updatePassword.php", c =>
        {
            if (Str(c.User["password"]) != Str(c.Request["currentPassword"]))
            {
                return Error(2, "Incorrect password.");
            }
            c.User["password"] = Str(c.Request["newPassword"]);
            return Ok();
        });

        api.Post("reportError.php", c =>
        {
            Console.Error.WriteLine($"reportError ({Str(c.Request["platform"])} {Str(c.Request["appVersion"])}): "
                                    + $"{Str(c.Request["condition"])}\n{Str(c.Request["stackTrace"])}");
            return Ok();
        });

        // Aircraft movements (snapshots entering, leaving or moving) in the last 30 days, and in the
        // same 30 days a year before.
        api.Post("populateDash.php", c =>
        {
            var dates = c.List("aircraft").OfType<JsonObject>().SelectMany(a => Objs(a["snapshots"]))
                .Where(s => Num(s["actionType"]) is >= 1 and <= 3)
                .Select(s => DateTime.TryParse(Str(s["snapshotDate"]), CultureInfo.InvariantCulture, out var d) ? d : DateTime.MinValue).ToList();
            int Count(DateTime end) => dates.Count(d => d > end.AddDays(-30) && d <= end);
            return Ok(new JsonObject
            {
                ["currentTotal"] = Count(DateTime.Today),
                ["previousTotal"] = Count(DateTime.Today.AddYears(-1)),
            });
        });

        api.Post("saveFolder.php", c =>
        {
            var id = store.NewId();
            c.List("folders").Add(new JsonObject { ["id"] = id, ["name"] = Str(c.Request["folderName"]) });
            return Ok(new JsonObject { ["folderID"] = id });
        });

        api.Post("addAircraftTypeFavorite.php", c =>
        {
            var favorites = Json.Arr(c.User, "aircraftTypeFavorites");
            var ids = (c.Request["ids"] as JsonArray ?? []).Select(Num).Where(id => favorites.All(f => Num(f) != id)).Distinct().ToList();
            if (favorites.Count + ids.Count > Num(store.Root["maxFavorites"]))
            {
                return Error(2, "Favorite count exceeded.");
            }
            ids.ForEach(id => favorites.Add(id));
            return Ok();
        });

        api.Post("deleteAircraftTypeFavorite.php", c =>
        {
            var ids = (c.Request["ids"] as JsonArray ?? []).Select(Num).ToHashSet();
            Json.Arr(c.User, "aircraftTypeFavorites").RemoveAll(f => ids.Contains(Num(f)));
            return Ok();
        });

        api.Post("addScheduledReport.php", c =>
        {
            var added = Objs(c.Request["reports"]).Select(r => (JsonObject)r.DeepClone()).ToList();
            added.ForEach(r =>
            {
                r["id"] = store.NewId();
                Json.Arr(c.User, "reports").Add(r.DeepClone());
            });
            return Ok(new JsonObject { ["reports"] = Arr(added) });
        });

        api.Post("updateScheduledReport.php", c =>
        {
            var reports = Json.Arr(c.User, "reports");
            var updated = Objs(c.Request["reports"]).ToList();
            if (updated.Any(r => reports.All(s => Num(s!["id"]) != Num(r["id"]))))
            {
                return Error(0, "Report not found.");
            }
            foreach (var r in updated)
            {
                reports[reports.Select(s => Num(s!["id"])).ToList().IndexOf(Num(r["id"]))] = r.DeepClone();
            }
            return Ok(new JsonObject { ["reports"] = Arr(updated) });
        });

        api.Post("deleteScheduledReport.php", c =>
        {
            var ids = (c.Request["ids"] as JsonArray ?? []).Select(Num).ToHashSet();
            Json.Arr(c.User, "reports").RemoveAll(r => ids.Contains(Num(r!["id"])));
            return Ok();
        });
    }
}
