// Stands in for the hosts an assistance request goes through: https://appbackend.example/ (media upload and linking,
// the deaf-mute e-mail, the track-and-trace switch), the TAA API on https://mediation.example/v2/ (the request that
// opens a case, the call-back agenda, the case of a phone, event labels), the digital intake on
// https://{env}api.roadhelp.example/ (cases-notifications), the smart-call queue on https://dev.smartcall.cc/ and
// Google's geocoding (country boxes and places from Seed/assistance.json).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace DorveNo.Backend.Hosts
{
    /// <summary>
    /// Registers the assistance hosts on the shared State after seeding it, and every handler runs
    /// under a lock on that State. Cases opened by the mediation request or by the digital intake
    /// are what SendImages, dossier/get and the agenda's booked slots later read. Slots builds the
    /// call-back agenda, Geocode answers Maps lookups from the seeded places, and Km gives the
    /// great-circle distance those places are ranked by.
    /// </summary>
    public static class Assistance
    {
        public static void Map(WebApplication app, State st)
        {
            st.SeedAssistance();
            var seed = st.AssistanceSeed;

            var ab = app.MapGroup("/api").RequireHost("appbackend.example");

            ab.PostUser(st, "Assistance/PostImage", (b, u) =>
            {
                var data = Http.Str(b, "Data");
                if (string.IsNullOrEmpty(data)) return Http.Fail("The media has no data", "NoData");
                var m = new StoredMedia { Id = st.Media.Count + 1, UserId = u.Id, Name = Http.Str(b, "Name"), IsPicture = Http.Bool(b, "IsPicture"), Data = Convert.FromBase64String(data) };
                st.Media[m.Id] = m;
                return Http.Ok(new { m.Id, m.IsPicture, m.Name, Uri = "https://appbackend.example/api/Assistance/Media/" + m.Id });
            });

            ab.Get(st, "Assistance/Media/{id:long}", c =>
                st.Media.TryGetValue(long.Parse((string)c.Request.RouteValues["id"]), out var m)
                    ? Results.File(m.Data, m.IsPicture ? "image/" + Path.GetExtension(m.Name ?? ".jpg").TrimStart('.') : "video/mp4") : Results.NotFound());

            ab.PostUser(st, "Assistance/SendImages", (b, u) =>
            {
                var cidDos = Http.Str(b, "Ciddos");
                var smartCallId = Http.Str(b, "SmartCallId");
                var c = cidDos != null ? st.Cases.GetValueOrDefault(cidDos) : st.Cases.Values.FirstOrDefault(x => smartCallId != null && x.SmartCallId == smartCallId);
                if (c == null) return Http.Fail("Unknown case", "UnknownCase");
                var ids = (Http.Get(b, "FileIds") as JsonArray ?? new JsonArray()).Select(i => (long)i).ToList();
                if (ids.Any(i => !st.Media.TryGetValue(i, out var m) || m.UserId != u.Id)) return Http.Fail("Unknown media", "UnknownMedia");
                c.Media.AddRange(ids.Except(c.Media));
                return Http.Ok(true);
            });

            ab.PostUser(st, "Assistance/SendDeafMuteEmail", (b, u) =>
            {
                var phone = State.Phone(Http.Str(Http.Get(b, "phoneNumber"), "number"));
                if (phone == null) return Http.Ok(false);
                var at = Http.Get(b, "location");
                st.Send("E-mail to " + seed["assistanceDesk"] + ": deaf-mute member " + Http.Str(u.Profile, "FirstName") + " " + Http.Str(u.Profile, "LastName") +
                        " (" + phone + ") asks for assistance at " + Http.Str(at, "lat") + "," + Http.Str(at, "lng") + " " + Http.Str(b, "additionalLocationInformation"));
                return Http.Ok(true);
            });

            ab.Get(st, "AppUsers/IsTrackandTraceActive", c => Http.Ok((bool)seed["trackAndTraceActive"]));

            var taa = app.MapGroup("/v2/rest/taa").RequireHost("mediation.example");
            taa.AddEndpointFilter(async (ctx, next) => st.Bearer(ctx.HttpContext).Token == null ? Results.StatusCode(401) : await next(ctx));

            taa.Post(st, "callcenter/prospect/geolocalized", (c, b) =>
            {
                if (b is not JsonObject p || State.Phone(Http.Str(Http.Get(p, "phoneNumber"), "number")) == null)
                    return Results.Json(new { message = "phoneNumber is required" }, statusCode: 400);
                p["id"] = State.RandomText(9);
                var k = st.OpenCase(p, (string)p["id"]);
                st.Send("Call centre: " + (Http.Bool(p, "callback") ? "call-back" : "call") + " request " + p["id"] + " from " + k.Phone + ", case " + k.CidDos);
                return Results.Json(p);
            });

            taa.Get(st, "callcenter/appointment", c => Results.Json(Slots(st, c.Request.Query["origin"], c.Request.Query["time"])));

            taa.Get(st, "dossier/get", c =>
            {
                string smartCallId = c.Request.Query["smartCallId"], origin = c.Request.Query["origin"];
                var k = st.OpenCaseOf(c.Request.Query["phoneNumber"]);
                if (smartCallId != null) k = st.Cases.Values.FirstOrDefault(x => x.SmartCallId == smartCallId && x.Phone == State.Phone(c.Request.Query["phoneNumber"]));
                return k == null || !string.IsNullOrEmpty(origin) && k.Origin != origin ? Results.NotFound() : Results.Json(State.Action(k));
            });

            taa.Get(st, "eventTrackAndtrace/eventParam", c => Results.Json(seed["eventLabels"]));

            var r = app.MapGroup("/web-claim/v1/web-claims").RequireHost("api.roadhelp.example", "*.api.roadhelp.example");
            r.Post(st, "cases-notifications", (c, b) =>
            {
                if (st.Bearer(c).Token?.Kind != "mulesoft") return Results.StatusCode(401);
                var phone = State.Phone(Http.Str(Http.Get(b, "phoneNumber"), "number"));
                var at = Http.Get(b, "location");
                if (phone == null || at == null || Http.Get(b, "vehicle") == null)
                    return Results.Json(new { type = "validation", title = "cid_dos missing", detail = "phoneNumber, location and vehicle are required" }, statusCode: 422);
                var open = st.OpenCaseOf(phone);
                if (open != null)
                    return Results.Json(new { requestId = State.RandomText(6), cid_dos = open.CidDos, cid_DosExist = true, isDigitalAssist = false, reason = "A case is already open for this phone" });
                var type = Http.Str(Http.Get(Http.Get(b, "vehicle"), "vehicleTypeEntry"), "id");
                var reason = (string)st.CountryAt((double)at["lat"], (double)at["lng"])?["code"] != "BE" ? "Digital intake is for Belgium only"
                    : type != "CAR" && type != "MOTORCYCLE" ? "Digital intake is for cars and motorbikes only"
                    : string.IsNullOrEmpty(Http.Str(b, "cause")) ? "No diagnosis" : Http.Bool(b, "deafMute") ? "Deaf-mute members are called back" : null;
                if (reason != null)
                    return Results.Json(new { requestId = State.RandomText(6), cid_DosExist = false, isDigitalAssist = false, reason });
                var k = st.OpenCase(b.DeepClone().AsObject(), null);
                st.Send("Digital claim " + k.CidDos + " opened for " + phone);
                return Results.Json(new { requestId = State.RandomText(6), claimUid = State.RandomText(9), cid_dos = k.CidDos, isDigitalAssist = true, cid_DosExist = false });
            });

            var s = app.MapGroup("/api/json").RequireHost("dev.smartcall.cc");
            s.Post(st, "save", (c, b) =>
            {
                var phone = State.Phone(Http.Str(b, "Phone"));
                if (phone == null) return Results.BadRequest();
                st.SmartCallQueue.RemoveAll(q => (string)q["Phone"] == phone);
                st.SmartCallQueue.Add(new JsonObject { ["Phone"] = phone, ["Saved"] = DateTime.UtcNow, ["Request"] = b.DeepClone() });
                return Results.Json(new { status = "OK", position = st.SmartCallQueue.Count });
            });

            s.Post(st, "ondemand", (c, b) =>
            {
                var sc = seed["smartCall"];
                int i = st.SmartCallQueue.FindIndex(q => (string)q["Phone"] == State.Phone(Http.Str(b, "Phone")));
                var wait = i < 0 ? 0 : (i + 1) * (int)sc["callbackSeconds"] - (int)(DateTime.UtcNow - (DateTime)st.SmartCallQueue[i]["Saved"]).TotalSeconds;
                string ms(int sec) => Math.Max(sec, 0) / 60 + "-" + Math.Max(sec, 0) % 60;
                return Results.Json(new { AppGUID = Http.Str(b, "AppGUID"), Queue = new[] { new { call = ms((st.SmartCallQueue.Count + 1) * (int)sc["callSeconds"]), callback = ms(wait) } } });
            });

            app.MapGet("/maps/api/geocode/json", (HttpContext c) =>
            {
                // Any non-empty key is accepted here, unlike Google, which rejects an invalid key
                // with REQUEST_DENIED; this denial also carries no error_message, which Google
                // adds.
                if (string.IsNullOrEmpty(c.Request.Query["key"])) return Results.Json(new { status = "REQUEST_DENIED", results = new object[0] });
                // Only a result_type of exactly country limits the answer here, unlike Google,
                // which also takes other types and several types joined by a pipe.
                lock (st) return Results.Json(Geocode(st, c.Request.Query["latlng"], c.Request.Query["address"], c.Request.Query["result_type"] == "country"));
            }).RequireHost("maps.googleapis.com");
        }

        /// <summary>The call-back slots of the agenda from the phone's time on, for daysProposalLimit days, less those booked by earlier requests.</summary>
        static JsonObject Slots(State st, string origin, string time)
        {
            var g = st.AssistanceSeed["agenda"];
            int minutes = (int)g["minimalDuration"];
            if (!DateTime.TryParse(time, CultureInfo.InvariantCulture, DateTimeStyles.None, out var now)) now = DateTime.Now;
            var booked = st.Cases.Values.SelectMany(k => Http.Get(k.Request, "appointmentSlots") as JsonArray ?? new JsonArray())
                .Select(x => Http.Get(x, "start")).Select(d => new DateTime(Http.Int(d, "year"), Http.Int(d, "month"), Http.Int(d, "day"), Http.Int(d, "hour"), Http.Int(d, "minute"), 0)).ToHashSet();
            JsonObject date(DateTime d) => new JsonObject { ["year"] = d.Year, ["month"] = d.Month, ["day"] = d.Day, ["hour"] = d.Hour, ["minute"] = d.Minute, ["second"] = 0 };
            var start = TimeSpan.Parse((string)g["dayStart"]);
            var end = TimeSpan.Parse((string)g["dayEnd"]);
            var slots = new JsonArray();
            for (int day = 0; day < (int)g["daysProposalLimit"]; day++)
                for (var t = now.Date.AddDays(day) + start; t + TimeSpan.FromMinutes(minutes) <= now.Date.AddDays(day) + end; t = t.AddMinutes(minutes))
                    if (t > now && !booked.Contains(t))
                        slots.Add(new JsonObject { ["date"] = date(t.Date), ["slot"] = new JsonObject { ["start"] = date(t), ["end"] = date(t.AddMinutes(minutes)) },
                            ["status"] = new JsonObject { ["code"] = "FREE", ["description"] = "Available" } });
            return new JsonObject
            {
                ["agenda"] = new JsonObject { ["origin"] = origin, ["visibleStatus"] = true, ["minimalDuration"] = minutes, ["daysProposalLimit"] = g["daysProposalLimit"]?.DeepClone(),
                    ["daySlot"] = new JsonObject { ["start"] = date(now.Date + start), ["end"] = date(now.Date + end) } },
                ["availableSlots"] = slots
            };
        }

        /// <summary>Google's answer for a position (its country, and the nearest seeded place within 2 km) or for an address (the seeded places that match).</summary>
        static JsonObject Geocode(State st, string latlng, string address, bool countryOnly)
        {
            var results = new JsonArray();
            JsonObject result(string text, double lat, double lng)
            {
                var country = st.CountryAt(lat, lng);
                var parts = new JsonArray();
                // The country is the only address component given here, unlike Google, which also
                // returns parts such as street, locality and postal code.
                if (country != null) parts.Add(new JsonObject { ["short_name"] = (string)country["code"], ["long_name"] = (string)country["name"], ["types"] = new JsonArray("country", "political") });
                return new JsonObject { ["formatted_address"] = text ?? (string)country?["name"], ["address_components"] = parts,
                    ["geometry"] = new JsonObject { ["location"] = new JsonObject { ["lat"] = lat, ["lng"] = lng } } };
            }
            var places = st.AssistanceSeed["places"].AsArray();
            var ll = (latlng ?? "").Split(',');
            if (ll.Length == 2 && double.TryParse(ll[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var lat) && double.TryParse(ll[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var lng))
            {
                // A position gets the nearest seeded place within 2 km, or else just the country
                // name, unlike Google, which reverse-geocodes any address it knows.
                var near = places.OrderBy(p => Km(lat, lng, (double)p["lat"], (double)p["lng"])).FirstOrDefault(p => Km(lat, lng, (double)p["lat"], (double)p["lng"]) < 2);
                var found = result(countryOnly ? null : (string)near?["address"], lat, lng);
                if (found["formatted_address"] != null) results.Add(found);
            }
            else if (!string.IsNullOrWhiteSpace(address))
                foreach (var p in places.Where(p => ((string)p["address"]).Contains(address.Trim(), StringComparison.OrdinalIgnoreCase)))
                    results.Add(result((string)p["address"], (double)p["lat"], (double)p["lng"]));
            // A request with neither latlng nor address gives ZERO_RESULTS here, where Google
            // answers INVALID_REQUEST.
            return new JsonObject { ["status"] = results.Count > 0 ? "OK" : "ZERO_RESULTS", ["results"] = results };
        }

        static double Km(double lat1, double lng1, double lat2, double lng2)
        {
            double r = Math.PI / 180, dLat = (lat2 - lat1) * r, dLng = (lng2 - lng1) * r;
            var h = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(lat1 * r) * Math.Cos(lat2 * r) * Math.Sin(dLng / 2) * Math.Sin(dLng / 2);
            return 12742 * Math.Asin(Math.Sqrt(h));
        }
    }
}
