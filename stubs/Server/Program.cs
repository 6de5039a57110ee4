// Replaces the app's PHP backend (WebConfig.webHostAPI + "xxx.php" = http://<host>/api/v1/xxx.php): an
// ASP.NET Core minimal API over the in-memory Store, loaded from seed.json at start.
//   dotnet run --project stubs/Server -- --urls http://127.0.0.1:5080
// Every call is a POST of the request's JSON (JsonUtility.ToJson of a Data.Json.JsonRequest), or a
// multipart form whose "json" part holds it; the reply is JSON with "error":{err_numb, err_desc}.
using System.Text.Json.Nodes;
using Server;

var app = WebApplication.CreateBuilder(args).Build();
var store = Store.Load(Path.Combine(AppContext.BaseDirectory, "seed.json"));
var api = new Api(app, store, "/api/v1/");
UserEndpoints.Map(api);
EntityEndpoints.Map(api);
AdminEndpoints.Map(api);

// Aircraft images (AircraftModel.filePath under WebConfig.webHost): blank placeholders, a grey
// silhouette of the model's collision outline.
app.MapGet("/images/aircraft/{file}", (string file) =>
{
    lock (store)
    {
        var model = Json.Objs(store.AppData["aircraftTypes"]).SelectMany(m => Json.Objs(m["models"]))
            .FirstOrDefault(m => Path.GetFileName(Json.Str(m["filePath"]).Replace(':', '-')) == file);
        return model == null ? Results.NotFound() : Results.Bytes(Png.Silhouette(Json.Objs(model["collisionVertices"])
            .Select(v => ((float)Json.Dbl(v["x"]), (float)Json.Dbl(v["y"]))).ToArray()), "image/png");
    }
});

// Stand-in of the outside form-mail service of the contact form (EmailFormController.formUrl): prints the
// message and answers the plain "OK" the form expects.
app.MapPost("/unity/send_form_email.php", async (HttpContext http) =>
{
    var form = await http.Request.ReadFormAsync();
    Console.WriteLine("Form mail: " + string.Join(" | ", form.Select(f => f.Key + "=" + f.Value)));
    return Results.Text("OK");
});

app.Run();

// The caller's session and org, and the request, for one endpoint call.
public sealed class Call
{
    public required Store Store { get; init; }
    public required JsonObject Request { get; init; }
    public JsonObject User { get; init; } = null!;
    public JsonObject Org { get; init; } = null!;
    public byte[]? File { get; init; }
    public HttpContext Http { get; init; } = null!;

    public uint UserID => (uint)Json.Num(User["id"]);
    public JsonArray List(string name) => Json.Arr(Org, name);
    public bool Has(string mask, long bit) => (Json.Num(User[mask]) & bit) == bit;
    public uint Req(string name) => (uint)Json.Num(Request[name]);

    // The alias the user picked at login (JsonRequest.aliasID), else the user's name.
    public string AliasName => Json.Objs(User["aliases"]).Where(a => Json.Num(a["id"]) == Req("aliasID"))
        .Select(a => Json.Str(a["name"])).FirstOrDefault() ?? Json.Str(User["userName"]);
}

public sealed class Api(WebApplication app, Store store, string prefix)
{
    public Store Store => store;

    // Maps POST <prefix><path>; unless session is false the caller's token must be known (else -3).
    public void Post(string path, Func<Call, object> handler, bool session = true)
    {
        app.MapPost(prefix + path, async (HttpContext http) =>
        {
            string text;
            byte[]? file = null;
            if (http.Request.ContentType?.StartsWith("multipart/", StringComparison.OrdinalIgnoreCase) == true)
            {
                var form = await http.Request.ReadFormAsync();
                var part = form.Files.GetFile("json");
                text = part != null ? await new StreamReader(part.OpenReadStream()).ReadToEndAsync() : form["json"].ToString();
                if (form.Files.GetFile("BGFile") is { } bg)
                {
                    using var bytes = new MemoryStream();
                    await bg.CopyToAsync(bytes);
                    file = bytes.ToArray();
                }
            }
            else
            {
                text = await new StreamReader(http.Request.Body).ReadToEndAsync();
            }

            JsonObject request;
            try { request = JsonNode.Parse(text, documentOptions: new() { AllowDuplicateProperties = false }) as JsonObject ?? new JsonObject(); }
            catch (System.Text.Json.JsonException) { request = new JsonObject(); }

            lock (store)
            {
                var call = session ? Open(request, file, http) : new Call { Store = store, Request = request, File = file, Http = http };
                var reply = call == null ? Json.Error(-3, "Session expired.") : handler(call);
                return reply as IResult ?? Results.Text(((JsonObject)reply).ToJsonString(), "application/json");
            }
        });
    }

    Call? Open(JsonObject request, byte[]? file, HttpContext http)
    {
        if (!store.Sessions.TryGetValue(Json.Str(request["sessionToken"]), out var userID)
            || userID != Json.Num(request["userID"]) || store.User(userID) is not { } user)
        {
            return null;
        }

        // A supervisor may work in the orgs listed for them (UserProfile.SetOrgID); others in their own.
        var orgID = (uint)Json.Num(request["currentOrgID"]);
        if (orgID == 0 || orgID == Json.Num(user["orgID"]) ||
            (user["supervisorOrgs"] as JsonArray)?.Any(o => Json.Num(o) == orgID) == true)
        {
            orgID = orgID == 0 ? (uint)Json.Num(user["orgID"]) : orgID;
            return store.Org(orgID) is { } org ? new Call { Store = store, Request = request, User = user, Org = org, File = file, Http = http } : null;
        }

        return null;
    }
}
