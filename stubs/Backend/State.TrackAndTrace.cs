// Stands in for the track-and-trace side of the call centre: the patrols an operator set up (Seed/trackandtrace.json),
// the operator's moves of a case (events added, patrol sent and moved: its distance and ETA are computed from the
// breakdown's position), what members sent about their case (call-backs, cancellations) and the intervention reports
// built from the cases a patrol was sent to. The cases themselves are State.Assistance.cs's Cases.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace DorveNo.Backend
{
    public partial class State
    {
        public JsonObject TrackAndTraceSeed;
        /// <summary>What members sent about a case, oldest first: {cidDos, kind ("callback" or "cancel"), body}.</summary>
        public readonly List<JsonObject> CaseMessages = new List<JsonObject>();

        public void SeedTrackAndTrace() =>
            TrackAndTraceSeed = JsonNode.Parse(File.ReadAllText(Path.Combine(Dir, "Seed", "trackandtrace.json"))).AsObject();

        public Case CaseById(string cidDos) => cidDos != null && Cases.TryGetValue(cidDos.Trim(), out var c) ? c : null;

        public JsonNode PatrolOf(string patrolId) =>
            TrackAndTraceSeed["patrols"].AsArray().FirstOrDefault(p => (string)p["patrolId"] == patrolId);

        /// <summary>The operator adds an event; "005B" (the mission is over) closes the case.</summary>
        public void AddCaseEvent(Case c, string type)
        {
            AddEvent(c, type);
            if (type == "005B") c.Closed = true;
        }

        /// <summary>Sends the patrol (a seeded one; the case's own when none is named) to, or moves it to, a position.</summary>
        public string MovePatrol(Case c, string patrolId, double lat, double lng)
        {
            patrolId ??= Http.Str(c.Patrol, "patrolId");
            var p = PatrolOf(patrolId);
            if (p == null) return "Unknown patrol " + patrolId;
            var at = Http.Get(c.Request, "location");
            var km = at == null ? 0 : Km(lat, lng, (double)at["lat"], (double)at["lng"]);
            var minutes = (int)Math.Ceiling(km / (double)TrackAndTraceSeed["patrolSpeedKmh"] * 60);
            c.Patrol = new JsonObject { ["patrolId"] = patrolId, ["timeBeforeArrival"] = minutes, ["timeToBeOn"] = minutes,
                ["distanceBeforeArrival"] = (int)(km * 1000), ["location"] = new JsonObject { ["lat"] = lat, ["lng"] = lng }, ["intern"] = (bool)p["intern"] };
            return null;
        }

        /// <summary>The intervention report of a case a patrol was sent to, as the web-claims reports give it.</summary>
        public JsonObject InterventionReport(Case c)
        {
            var v = Http.Get(c.Request, "vehicle");
            var driver = PatrolOf(Http.Str(c.Patrol, "patrolId"));
            return new JsonObject
            {
                ["claimId"] = c.CidDos, ["firstContactDate"] = c.Created.ToLocalTime(),
                ["objects"] = new JsonObject { ["_type"] = Http.Str(Http.Get(v, "vehicleTypeEntry"), "id"), ["licensePlate"] = Http.Str(v, "licencePlate"), ["vin"] = Http.Str(v, "vin"),
                    ["VehicleDetails"] = new JsonObject { ["make"] = Http.Str(Http.Get(v, "brand"), "description"), ["model"] = Http.Str(Http.Get(v, "model"), "description") },
                    ["VehicleFaults"] = new JsonObject { ["faultCode"] = Http.Str(c.Request, "cause"), ["symptomDescription"] = Http.Str(c.Request, "causeDescription"), ["faultTimestamp"] = c.Created.ToLocalTime() } },
                ["Services"] = new JsonArray(new JsonObject { ["_type"] = "Patrol", ["servicePatrol"] = new JsonObject { ["interventionDriver"] = new JsonObject {
                    ["interventionDriverId"] = Http.Str(c.Patrol, "patrolId"), ["firstName"] = (string)driver?["firstName"], ["lastName"] = (string)driver?["lastName"] } } })
            };
        }

        static double Km(double lat1, double lng1, double lat2, double lng2)
        {
            double r = Math.PI / 180, dLat = (lat2 - lat1) * r, dLng = (lng2 - lng1) * r;
            var h = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(lat1 * r) * Math.Cos(lat2 * r) * Math.Sin(dLng / 2) * Math.Sin(dLng / 2);
            return 12742 * Math.Asin(Math.Sqrt(h));
        }
    }
}
