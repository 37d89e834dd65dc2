// Stands in for the connected-car servers: https://app-backend.example/api/ConnectMyCar/* (the app's backend in front
// of the platform: Bearer identity token, envelope replies, the platform token travels in the bodies as tokenSynevel)
// and https://api.connectmy.car/auth/* (the platform's sign-in: raw JSON, a SynevelError body on failure).
// The store is in State.ConnectedCar.cs; telemetry is read per IMEI, for the car linked to the caller's profile only.
using System;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;

namespace DorveNo.Backend.Hosts
{
    public static class ConnectedCar
    {
        public static void Map(WebApplication app, State st)
        {
            var g = app.MapGroup("/api/ConnectMyCar").RequireHost("app-backend.example");

            g.PostUser(st, "GetUserDataFromEmail", (b, u) =>
                Http.Ok(st.CarAccountBy(Http.Str(b, "email")) is CarAccount a ? new { uuid = a.Uuid } : null));

            g.PostUser(st, "CreateAccount", (b, u) =>
            {
                if (string.IsNullOrWhiteSpace(Http.Str(b, "email"))) return Http.Fail("E-mail missing", "EmailMissing");
                if (st.CarAccountBy(Http.Str(b, "email")) != null) return Http.Fail("Account already exists", "AccountAlreadyExists");
                return Http.Ok(st.CreateCarAccount(b).Account.Data);
            });

            g.PostUser(st, "GetUsertoken", (b, u) =>
            {
                var a = st.CarAccountBy(Http.Str(b, "email"));
                if (a == null || a.PasswordEncrypted != Http.Str(b, "password")) return Http.Fail("Bad credentials", "BadCredentials");
                return Http.Ok(st.Issue("synevel", a.Uuid, TimeSpan.FromHours(1)).Value);
            });

            g.PostUser(st, "SaveUuid", (b, u) =>
            {
                var a = st.CarAccounts.FirstOrDefault(x => x.Uuid == Http.Str(b, "uuid"));
                if (a == null) return Http.Ok(false);
                u.Profile["SynevelUuid"] = a.Uuid;
                u.Profile["SynevelPassEncrypted"] = a.PasswordEncrypted;
                return Http.Ok(true);
            });

            g.PostUser(st, "GetCarDataFromPlate", (b, u) => Http.Ok(CarData(st, st.CarByPlate(Http.Str(b, "tagNumber"), u))));
            g.PostUser(st, "GetCarDataFromVin", (b, u) => Http.Ok(CarData(st, st.LinkedCars.FirstOrDefault(c => c.Vin != null && c.Vin == Http.Str(b, "vin")))));
            g.PostUser(st, "GetCarDataFromUserUUID", (b, u) =>
                Http.Ok(CarData(st, st.LinkedCars.FirstOrDefault(c => c.Imei != null && c.UserUuid != null && c.UserUuid == Http.Str(b, "userUuid")))));

            g.PostUser(st, "LinkDongle", (b, u) =>
            {
                string userUuid = Http.Str(b, "userUuid"), imei = Http.Str(b, "imei")?.Trim();
                if (!Platform(st, Http.Str(b, "tokenSynevel"), userUuid)) return Http.Unauthorized();
                if (!State.IsImei(imei)) return Http.Fail("Invalid IMEI " + imei, "InvalidImei");
                var car = st.CarByPlate(Http.Str(b, "licenseplate"), u);
                if (car == null) return Http.Fail("License plate missing", "PlateMissing");
                if (st.LinkedCars.Any(c => c.Imei == imei && c != car)) return Http.Fail("IMEI already linked to another car", "ImeiInUse");
                st.LinkDongle(car, userUuid, imei, Http.Bool(u.Profile, "IsTester"));
                return Http.Ok(true);
            });

            g.PostUser(st, "GetApplicationsOptInDetails", (b, u) =>
            {
                var ids = (Http.Get(b, "applications") as JsonArray ?? new JsonArray()).Select(x => Http.Str(x, "appId")).ToList();
                return Http.Ok(st.PartnerApps.Where(x => ids.Contains(Http.Str(x, "uuid"))).ToList());
            });

            g.PostUser(st, "SaveApplicationsOptInDetails", (b, u) =>
            {
                var saved = new JsonArray();
                foreach (var o in Http.Get(b, "synevelOptinInputs") as JsonArray ?? new JsonArray())
                {
                    string carUuid = Http.Str(o, "carUuid"), appUuid = Http.Str(o, "applicationUuid");
                    var car = st.LinkedCars.FirstOrDefault(c => c.Uuid == carUuid);
                    if (car == null || !Platform(st, Http.Str(b, "tokenSynevel"), car.UserUuid)) return Http.Unauthorized();
                    if (!st.PartnerApps.Any(x => Http.Str(x, "uuid") == appUuid)) return Http.Fail("Unknown application " + appUuid, "UnknownApplication");
                    st.CarOptIns.RemoveAll(x => Http.Str(x, "carUuid") == carUuid && Http.Str(x, "applicationUuid") == appUuid);
                    var optIn = new JsonObject { ["uuid"] = Guid.NewGuid().ToString(), ["applicationUuid"] = appUuid, ["carUuid"] = carUuid, ["creationDate"] = DateTime.UtcNow };
                    st.CarOptIns.Add(optIn);
                    saved.Add(optIn.DeepClone());
                }
                return Http.Ok(saved);
            });

            // The query of the platform's data API travels in "url": deviceId, type, after, before, page, size.
            foreach (var path in new[] { "GetTelemetricsWithTreatment", "GetSharpTurnsDetails", "GetRapidAccelerationDetails", "GetRapidDecelerationDetails", "GetTelemetrics" })
                g.PostUser(st, path, (b, u) => Telemetry(st, path, b, u));

            // What a dongle sends comes from the operator, on any host: POST /__operator/dongles/{imei}/frames with one frame
            // or an array of them (see State.PostFrames).
            app.Post(st, "/__operator/dongles/{imei}/frames", (c, b) =>
            {
                var imei = (string)c.Request.RouteValues["imei"];
                var error = b is JsonObject || b is JsonArray ? st.PostFrames(imei, b as JsonArray ?? new JsonArray(b.DeepClone())) : "No frames";
                return error != null ? Results.BadRequest(error) : Results.Json(new { imei, frames = st.DongleFrames.Count(f => f.Imei == imei) });
            });

            // The platform's operator moves a linked car to another dongle: POST /__operator/dongles/{imei}/move {"imei": new}.
            app.Post(st, "/__operator/dongles/{imei}/move", (c, b) =>
            {
                var car = st.LinkedCars.FirstOrDefault(l => l.Imei == (string)c.Request.RouteValues["imei"]);
                var imei = Http.Str(b, "imei");
                if (car == null || !State.IsImei(imei)) return Results.BadRequest(car == null ? "No car on this dongle" : "Invalid IMEI " + imei);
                st.LinkDongle(car, car.UserUuid, imei, false);
                return Results.Json(new { plate = car.Plate, imei });
            });

            var auth = app.MapGroup("/auth").RequireHost("api.connectmy.car");

            auth.Post(st, "auth", (c, b) =>
            {
                var a = st.CarAccountBy(Http.Str(b, "login"));
                if (!st.CheckCarPassword(a, Http.Str(b, "password")))
                    return Error(401, "Bad credentials", "org.springframework.security.authentication.BadCredentialsException");
                return Results.Json(new { token = st.Issue("synevel", a.Uuid, TimeSpan.FromHours(1)).Value });
            });

            auth.Get(st, "refreshToken", c =>
            {
                var t = st.Bearer(c).Token;
                if (t == null || t.Kind != "synevel") return Error(401, "Access denied", "be.connectedcar.zuul.exception.AccessDeniedException");
                return Results.Json(new { token = st.Issue("synevel", t.Subject, TimeSpan.FromHours(1)).Value });
            });
        }

        /// <summary>Records of the IMEI as the platform's data API gives them: a typed list, or for GetTelemetrics a HAL page as text.</summary>
        static IResult Telemetry(State st, string path, JsonNode b, User u)
        {
            var q = QueryHelpers.ParseQuery(Http.Str(b, "url") ?? "");
            string Q(string k) => q.TryGetValue(k, out var v) ? v.ToString() : "";
            string imei = Q("deviceId"), type = Q("type");
            if (type == "" || !st.LinkedCars.Any(c => c.Imei != null && c.Imei == imei && c.UserUuid != null && c.UserUuid == Http.Str(u.Profile, "SynevelUuid")))
                return Http.Unauthorized();
            long Num(string k) => long.TryParse(Q(k), out var n) ? n : 0;
            int size = (int)(Num("size") > 0 ? Num("size") : 20), page = (int)Num("page");
            var all = st.Telemetry(imei, type, Num("after"), Num("before"));
            var items = all.Skip(page * size).Take(size).Select(x => x.DeepClone()).ToList();
            if (path != "GetTelemetrics") return Http.Ok(items);
            var name = type.Substring(type.LastIndexOf('.') + 1);
            return Http.Ok(new JsonObject
            {
                ["_embedded"] = new JsonObject { ["ds:" + char.ToLowerInvariant(name[0]) + name.Substring(1) + "s"] = new JsonArray(items.ToArray()) },
                ["page"] = new JsonObject { ["size"] = size, ["totalElements"] = all.Count, ["totalPages"] = (all.Count + size - 1) / size, ["number"] = page }
            }.ToJsonString());
        }

        /// <summary>Whether a platform token issued here (still valid) belongs to the account.</summary>
        static bool Platform(State st, string token, string accountUuid) =>
            token != null && st.Tokens.TryGetValue(token, out var t) && t.Kind == "synevel" && t.Subject == accountUuid && (t.Expires == null || t.Expires > DateTime.UtcNow);

        static IResult Error(int status, string message, string type) =>
            Results.Json(new { status = status.ToString(), message, code = status.ToString(), exceptionType = type }, statusCode: status);

        /// <summary>The car as the app reads it, with its last position and diagnostics from the dongle's frames.</summary>
        static JsonObject CarData(State st, LinkedCar c)
        {
            if (c == null) return null;
            var fix = st.LastFrame(c.Imei, State.Interpreter + "gpsdata.GpsData", State.Interpreter + "tripdata.IgnitionOff")?["gpsPosition"];
            var flow = st.LastFrame(c.Imei, State.Interpreter + "vehicledata.VehicleDataFlow");
            DateTime When(JsonNode n, string k) => DateTimeOffset.FromUnixTimeSeconds((long)n[k]).UtcDateTime;
            return new JsonObject
            {
                ["uuid"] = c.Uuid, ["userUuid"] = c.UserUuid, ["imei"] = c.Imei, ["licenseplate"] = c.Plate, ["vin"] = c.Vin,
                ["make"] = c.Make, ["model"] = c.Model, ["color"] = c.Color,
                ["location"] = fix == null ? null : new JsonObject { ["longitude"] = fix["position"]["x"]?.DeepClone(), ["latitude"] = fix["position"]["y"]?.DeepClone(), ["locationTimestamp"] = When(fix, "positionTime") },
                ["diagnostics"] = flow == null ? null : new JsonObject { ["batteryVoltage"] = flow["batteryVoltage"]?.DeepClone(), ["fuelLevel"] = flow["fuelLevelInput"]?.DeepClone(),
                    ["engineCoolantTemp"] = flow["engineCoolantTemperature"]?.DeepClone(), ["diagnosticsTimestamp"] = When(flow, "frameTime").ToString("o") },
                ["error"] = null, ["obdUrl"] = null
            };
        }
    }
}
