// Replaces the app's PHP backend: the org's aircraft, obstacles and facilities (UserEntity JSON), their
// snapshots, the aircraft event records, facility backgrounds and the catalogue's collision vertices.
// Snapshots are keyed by snapshotDate + attime: a request sends only the changed ones (delete:true
// removes one), a reply holds the full list sorted by that key.
using System.Globalization;
using System.Text.Json.Nodes;
using static Server.Json;

namespace Server;

public static class EntityEndpoints
{
    const int AddedToFacility = 0, RemovedFromFacility = 1, UpdatedInFacility = 2;  // Data.Json.EventRecordActionType

    public static void Map(Api api)
    {
        var store = api.Store;

        api.Post("getFacility.php", c =>
        {
            var id = c.Req("facilityID");
            var facility = Find(c.List("facilities"), id);
            if (facility == null)
            {
                return Error(2, "Facility not found.");
            }
            bool InIt(JsonObject e) => Objs(e["snapshots"]).Any(s => Num(s["facilityID"]) == id);
            return Ok(new JsonObject
            {
                ["facilities"] = Arr([facility]),
                ["facilityBackgroundMeta"] = Arr(Objs(c.List("facilityBackgroundMeta")).Where(b => Num(b["facilityID"]) == id)),
                ["obstacles"] = Arr(Objs(c.List("obstacles")).Where(InIt)),
                ["aircraft"] = Arr(Objs(c.List("aircraft")).Where(InIt)),
            });
        });

        api.Post("addAircraft.php", c =>
        {
            var sent = Objs(c.Request["aircraft"]).ToList();
            if (sent.Any(a => TailTaken(c.List("aircraft"), a, 0)) || sent.Select(a => Str(a["tail"]).ToUpperInvariant()).Distinct().Count() < sent.Count)
            {
                return Error(2, "Aircraft tail already exists.");
            }
            return Ok(new JsonObject { ["aircraft"] = Arr(sent.Select(a => Add(c, "aircraft", a, null))) });
        });

        api.Post("updateAircraft.php", c => Update(c, "aircraft", "Aircraft", 2, "Aircraft tail already exists."));

        api.Post("deleteAircraft.php", c => Delete(c, "aircraft"));

        api.Post("addObstacle.php", c =>
        {
            var sent = Objs(c.Request["obstacles"]).ToList();
            if (sent.Any(o => TailTaken(c.List("obstacles"), o, 0)))
            {
                return Error(2, "Obstacle tail already exists.");
            }
            return Ok(new JsonObject { ["obstacles"] = Arr(sent.Select(o => Add(c, "obstacles", o, null))) });
        });

        api.Post("updateObstacle.php", c => Update(c, "obstacles", "Obstacle", 2, "Obstacle tail already exists."));

        api.Post("deleteObstacle.php", c => Delete(c, "obstacles"));

        // New facilities, or a copy: then facilities[0].id is the source, the obstacles' snapshots point at
        // it and are moved to the copy (duplicate names allowed, copied obstacles get new tails).
        api.Post("addFacility.php", c =>
        {
            var facilities = Objs(c.Request["facilities"]).ToList();
            var obstacles = Objs(c.Request["obstacles"]).ToList();
            var isCopy = Bool(c.Request["allowDuplicates"]);
            if (!isCopy && facilities.Any(f => NameTaken(c.List("facilities"), f, 0)))
            {
                return Error(2, "Facility name already exists.");
            }
            if (!isCopy && obstacles.Any(o => TailTaken(c.List("obstacles"), o, 0)))
            {
                return Error(3, "Obstacle tail already exists.");
            }
            if (c.List("facilities").Count + facilities.Count > Num(c.Org["maxFacilities"]))
            {
                return Error(5, "Exceeded maximum number of facilities.");
            }

            var newIDs = new Dictionary<long, uint>();
            var added = facilities.Select(f =>
            {
                var facility = Add(c, "facilities", f, null);
                newIDs[Num(f["id"])] = (uint)Num(facility["id"]);
                return facility;
            }).ToList();
            var copies = obstacles.Select(o =>
            {
                var copy = (JsonObject)o.DeepClone();
                if (TailTaken(c.List("obstacles"), copy, 0))
                {
                    copy["tail"] = Guid.NewGuid().ToString("N")[..8];
                }
                return Add(c, "obstacles", copy, newIDs);
            }).ToList();
            return Ok(new JsonObject { ["facilities"] = Arr(added), ["obstacles"] = Arr(copies) });
        });

        api.Post("updateFacility.php", c => Update(c, "facilities", "Facility", 2, "Facility name already exists."));

        // Deletes the facility and its background; snapshots in it become "in no facility"; aircraft not in
        // the fleet and obstacles that were only ever in it go with it (a stay in no facility is another place).
        api.Post("deleteFacility.php", c =>
        {
            foreach (var id in (c.Request["ids"] as JsonArray ?? []).Select(n => (uint)Num(n)))
            {
                c.List("facilities").RemoveAll(f => Num(f!["id"]) == id);
                c.List("facilityBackgroundMeta").RemoveAll(b => Num(b!["facilityID"]) == id);
                store.BackgroundImages.Remove(id);
                bool OnlyIn(JsonObject e) => Objs(e["snapshots"]).Any(s => Num(s["facilityID"]) == id)
                                             && Objs(e["snapshots"]).All(s => Num(s["facilityID"]) == id);
                c.List("aircraft").RemoveAll(a => !Bool(a!["inFleet"]) && OnlyIn(a.AsObject()));
                c.List("obstacles").RemoveAll(o => OnlyIn(o!.AsObject()));
                foreach (var s in new[] { "aircraft", "obstacles", "facilities" }.SelectMany(l => Objs(c.List(l)))
                             .SelectMany(e => Objs(e["snapshots"])).Where(s => Num(s["facilityID"]) == id))
                {
                    s["facilityID"] = 0;
                    s["position"] = new JsonObject { ["x"] = 0, ["y"] = 0, ["z"] = 0 };
                }
            }
            return Ok();
        });

        // ModifyUserFacilityBackgroundRequest, JSON or multipart with the image in part "BGFile".
        api.Post("setFacilityBackground.php", c =>
        {
            var id = c.Req("facilityID");
            if (Find(c.List("facilities"), id) == null)
            {
                return Error(3, "Facility not found.");
            }
            var metas = c.List("facilityBackgroundMeta");
            var meta = Objs(metas).FirstOrDefault(b => Num(b["facilityID"]) == id);
            if (Bool(c.Request["delete"]))
            {
                metas.RemoveAll(b => Num(b!["facilityID"]) == id);
                store.BackgroundImages.Remove(id);
                return Ok();
            }
            if (c.File is { Length: 0 })
            {
                return Error(2, "Upload error.");
            }
            if (c.File != null)
            {
                store.BackgroundImages[id] = c.File;
            }
            else if (!store.BackgroundImages.ContainsKey(id))
            {
                return Error(3, "No background image has been uploaded for this facility.");
            }
            if (meta == null)
            {
                metas.Add(meta = new JsonObject { ["facilityID"] = id, ["version"] = 0 });
            }
            foreach (var field in new[] { "position", "rotation", "scale", "metaFlags" })
            {
                meta[field] = c.Request[field]?.DeepClone();
            }
            meta["version"] = Num(meta["version"]) + 1;
            return Ok();
        });

        // The stored image itself, not JSON.
        api.Post("getFacilityBackground.php", c =>
            Find(c.List("facilities"), c.Req("facilityID")) != null && store.BackgroundImages.TryGetValue(c.Req("facilityID"), out var image)
                ? Results.Bytes(image, image.Length > 0 && image[0] == 0x89 ? "image/png" : "image/jpeg")
                : Results.NotFound());

        // CreateVertexRequest {id, vertices}: the collision outline (unit range, origin at the centre).
        api.Post("updateAircraftVertices.php", c => SetVertices(c, Objs(store.AppData["aircraftTypes"]).SelectMany(m => Objs(m["models"]))));
        api.Post("updateObstacleVertices.php", c => SetVertices(c, Objs(store.AppData["obstacleTypes"])));
    }

    static JsonObject? Find(JsonArray list, long id) => Objs(list).FirstOrDefault(e => Num(e["id"]) == id);

    static bool TailTaken(JsonArray list, JsonObject sent, long exceptID) => Objs(list).Any(e => Num(e["id"]) != exceptID
        && string.Equals(Str(e["tail"]), Str(sent["tail"]), StringComparison.OrdinalIgnoreCase));

    static bool NameTaken(JsonArray list, JsonObject sent, long exceptID) => Objs(list).Any(e => Num(e["id"]) != exceptID
        && string.Equals(Str(e["nameA"]) + "\n" + Str(e["nameB"]), Str(sent["nameA"]) + "\n" + Str(sent["nameB"]), StringComparison.OrdinalIgnoreCase));

    // A facility's walls and their doors.
    static IEnumerable<JsonObject> Parts(JsonObject entity) => Objs(entity["segments"]).Concat(Objs(entity["segments"]).SelectMany(s => Objs(s["doors"])));

    // A new entity with a new id (and new segment/door ids) from what the client sent.
    static JsonObject Add(Call c, string list, JsonObject sent, Dictionary<long, uint>? facilityIDs)
    {
        var entity = new JsonObject { ["id"] = c.Store.NewId(), ["snapshots"] = new JsonArray() };
        c.List(list).Add(entity);
        Apply(c, list, entity, sent, facilityIDs);
        foreach (var part in Parts(entity))
        {
            part["id"] = c.Store.NewId();
        }
        return (JsonObject)entity.DeepClone();
    }

    static JsonObject Update(Call c, string list, string kind, int takenCode, string takenText)
    {
        var sent = Objs(c.Request[list]).ToList();
        if (sent.Any(e => Find(c.List(list), Num(e["id"])) == null))
        {
            return Error(0, kind + " not found.");
        }
        var allowDuplicates = Bool(c.Request["allowDuplicates"]);
        if (sent.Any(e => list == "facilities" ? !allowDuplicates && NameTaken(c.List(list), e, Num(e["id"])) : TailTaken(c.List(list), e, Num(e["id"]))))
        {
            return Error(takenCode, takenText);
        }
        foreach (var e in sent)
        {
            Apply(c, list, Find(c.List(list), Num(e["id"]))!, e, null);
        }
        return Ok(new JsonObject { [list] = Arr(sent.Select(e => Find(c.List(list), Num(e["id"])))) });
    }

    static JsonObject Delete(Call c, string list)
    {
        var ids = (c.Request["ids"] as JsonArray ?? []).Select(Num).ToHashSet();
        c.List(list).RemoveAll(e => ids.Contains(Num(e!["id"])));
        return Ok();
    }

    // Copies the sent fields (the client-only m_* lists and the snapshot deltas aside), then applies the
    // snapshot deltas; for aircraft each change of facility is an event record.
    static void Apply(Call c, string list, JsonObject entity, JsonObject sent, Dictionary<long, uint>? facilityIDs)
    {
        foreach (var (name, value) in sent.Where(p => p.Key is not ("id" or "snapshots") && !p.Key.StartsWith("m_")).ToList())
        {
            entity[name] = value?.DeepClone();
        }
        foreach (var item in Parts(entity))
        {
            if (Num(item["id"]) == 0) item["id"] = c.Store.NewId();
        }

        var snapshots = Objs(entity["snapshots"]).ToDictionary(Key, s => (JsonObject)s.DeepClone());
        foreach (var delta in Objs(sent["snapshots"]).Select(s => (JsonObject)s.DeepClone()))
        {
            if (Bool(delta["delete"]))
            {
                snapshots.Remove(Key(delta));
                continue;
            }
            if (facilityIDs != null && facilityIDs.TryGetValue(Num(delta["facilityID"]), out var newID))
            {
                delta["facilityID"] = newID;
            }
            if (list == "aircraft")
            {
                var before = snapshots.Where(s => string.CompareOrdinal(s.Key, Key(delta)) <= 0).OrderBy(s => s.Key, StringComparer.Ordinal).LastOrDefault().Value;
                Record(c, entity, Num(before?["facilityID"]), delta);
            }
            snapshots[Key(delta)] = delta;
        }
        entity["snapshots"] = new JsonArray(snapshots.OrderBy(s => s.Key, StringComparer.Ordinal).Select(s => (JsonNode)s.Value).ToArray());
    }

    static string Key(JsonObject snapshot) => Str(snapshot["snapshotDate"]) + " " +
        (TimeSpan.TryParse(Str(snapshot["attime"]), CultureInfo.InvariantCulture, out var time) ? time : TimeSpan.Zero).ToString(@"hh\:mm\:ss");

    static void Record(Call c, JsonObject aircraft, long from, JsonObject snapshot)
    {
        var to = Num(snapshot["facilityID"]);
        if (from == to && to > 0) Add(UpdatedInFacility, to);
        if (from != to && from > 0) Add(RemovedFromFacility, from);
        if (from != to && to > 0) Add(AddedToFacility, to);

        void Add(int action, long facilityID)
        {
            var facility = Find(c.List("facilities"), facilityID);
            c.List("aircraftEventRecords").Add(new JsonObject
            {
                ["id"] = c.Store.NewId(),
                ["aircraftTail"] = Str(aircraft["tail"]),
                ["actionType"] = action,
                ["actionDateTime"] = Key(snapshot),
                ["facilityName"] = (Str(facility?["nameA"]) + " " + Str(facility?["nameB"])).Trim(),
                ["userName"] = c.AliasName,
            });
        }
    }

    static JsonObject SetVertices(Call c, IEnumerable<JsonObject> types)
    {
        var type = types.FirstOrDefault(t => Num(t["id"]) == c.Req("id"));
        if (type == null)
        {
            return Error(0, "Type not found.");
        }
        type["collisionVertices"] = c.Request["vertices"]?.DeepClone();
        if (type["version"] != null)
        {
            type["version"] = Num(type["version"]) + 1;  // a new silhouette for the image cache
        }
        return Ok();
    }
}
