// Replaces the app's PHP backend: the state it kept in its database, held in memory. It is the seed
// file's JSON tree itself (orgs with their facilities, obstacles, aircraft, tow and event records;
// users with their prefs, aliases, messages, reports and favourites; the app-data catalogue), changed
// in place, plus the sessions and the uploaded background images.
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace Server;

public sealed class Store
{
    public readonly JsonObject Root;
    public readonly Dictionary<string, uint> Sessions = new();          // token -> user id
    public readonly Dictionary<uint, byte[]> BackgroundImages = new();  // facility id -> image bytes
    uint m_NextId;

    Store(JsonObject root)
    {
        Root = root;
        m_NextId = MaxId(root) + 1;

        // Seed entities and users get what they leave out from "entityDefaults" and "defaultPrefs".
        var defaults = root["entityDefaults"] as JsonObject ?? new JsonObject();
        foreach (var org in Json.Objs(root["orgs"]))
        {
            foreach (var list in new[] { "facilities", "obstacles", "aircraft" })
            {
                foreach (var entity in Json.Objs(org[list]))
                {
                    Fill(entity, defaults["entity"]);
                    Fill(entity, defaults[list]);
                }
            }
        }
        foreach (var user in Json.Objs(root["users"]))
        {
            Fill(user, new JsonObject { ["userPrefs"] = root["defaultPrefs"]?.DeepClone() });
        }
    }

    static void Fill(JsonObject target, JsonNode? defaults)
    {
        foreach (var (name, value) in (defaults as JsonObject)?.ToList() ?? [])
        {
            if (!target.ContainsKey(name))
            {
                target[name] = value?.DeepClone();
            }
        }
    }

    public JsonArray Users => (JsonArray)Root["users"]!;
    public JsonArray Orgs => (JsonArray)Root["orgs"]!;
    public JsonObject AppData => (JsonObject)Root["appData"]!;

    // Seed dates are written relative to the start: "@-2" is two days ago ("yyyy-MM-dd"), "@1 14:30" is
    // tomorrow at 14:30 ("yyyy-MM-dd HH:mm:ss").
    public static Store Load(string path)
    {
        var text = Regex.Replace(File.ReadAllText(path), "\"@([+-]?\\d+)( \\d\\d:\\d\\d)?\"", m =>
        {
            var date = DateTime.Today.AddDays(int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture));
            return m.Groups[2].Success
                ? "\"" + date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + m.Groups[2].Value + ":00\""
                : "\"" + date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "\"";
        });
        return new Store(JsonNode.Parse(text)!.AsObject());
    }

    static uint MaxId(JsonNode? node) => node switch
    {
        JsonObject o => o.Select(p => p.Key == "id" ? (uint)Json.Num(p.Value) : MaxId(p.Value)).DefaultIfEmpty(0u).Max(),
        JsonArray a => a.Select(MaxId).DefaultIfEmpty(0u).Max(),
        _ => 0,
    };

    public uint NewId() => m_NextId++;

    public JsonObject? User(uint id) => Users.Select(u => u!.AsObject()).FirstOrDefault(u => Json.Num(u["id"]) == id);
    public JsonObject? Org(uint id) => Orgs.Select(o => o!.AsObject()).FirstOrDefault(o => Json.Num(o["id"]) == id);
}

public static class Json
{
    public static long Num(JsonNode? n) => n?.GetValueKind() switch
    {
        JsonValueKind.Number => (long)double.Parse(n.ToJsonString(), CultureInfo.InvariantCulture),
        JsonValueKind.True => 1,
        _ => 0,
    };

    public static double Dbl(JsonNode? n) => n?.GetValueKind() == JsonValueKind.Number ? double.Parse(n.ToJsonString(), CultureInfo.InvariantCulture) : 0;
    public static string Str(JsonNode? n) => n?.GetValueKind() == JsonValueKind.String ? n.GetValue<string>() : "";
    public static bool Bool(JsonNode? n) => n?.GetValueKind() == JsonValueKind.True;
    public static IEnumerable<JsonObject> Objs(JsonNode? n) => (n as JsonArray)?.OfType<JsonObject>() ?? [];
    public static JsonArray Arr(IEnumerable<JsonNode?> items) => new(items.Select(i => i?.DeepClone()).ToArray());
    public static JsonArray Arr(JsonObject parent, string name) => parent[name] as JsonArray ?? (JsonArray)(parent[name] = new JsonArray());

    public static JsonObject Error(int numb, string desc) =>
        new() { ["error"] = new JsonObject { ["err_numb"] = numb, ["err_desc"] = desc } };

    public static JsonObject Ok(JsonObject? reply = null)
    {
        reply ??= new JsonObject();
        reply["error"] = new JsonObject { ["err_numb"] = 1, ["err_desc"] = "" };
        return reply;
    }
}
