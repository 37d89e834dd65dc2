// Stands in for the stores behind an assistance request: the cases (dossiers) of the call centre, the media uploaded
// for them, the smart-call waiting queue and the call-back agenda; reference data an operator set up: Seed/assistance.json.
// Shape of a case, for the hosts that follow it (track and trace):
//   Cases[cidDos] = Case { CidDos ("YYYYBE" + 6 digits), Phone (international form), Origin, SmartCallId (null for a
//   digital intake), Request (the posted CallProspectGeoLocalized JSON), Events (JsonObject each: eventId, eventType,
//   eventDate{year,month,day,hour,minute,second,millisecond}), Patrol (JsonObject: patrolId, timeBeforeArrival, timeToBeOn,
//   distanceBeforeArrival, location{lat,lng}, intern; null until a patrol is sent), Media (uploaded file ids), Created (UTC),
//   Closed }. A case is open while not Closed and less than a day old; Action(c) renders it as the TAA "Action".
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json.Nodes;

namespace DorveNo.Backend
{
    public class Case
    {
        public string CidDos, Phone, Origin, SmartCallId;
        public JsonObject Request;
        public List<JsonObject> Events = new List<JsonObject>();
        public JsonObject Patrol;
        public List<long> Media = new List<long>();
        public DateTime Created = DateTime.UtcNow;
        public bool Closed;

        public bool IsOpen => !Closed && Created > DateTime.UtcNow.AddDays(-1);
    }

    public class StoredMedia
    {
        public long Id;
        public string UserId, Name;
        public bool IsPicture;
        public byte[] Data;
    }

    public partial class State
    {
        public readonly Dictionary<string, Case> Cases = new Dictionary<string, Case>();
        public readonly Dictionary<long, StoredMedia> Media = new Dictionary<long, StoredMedia>();
        public readonly List<JsonObject> SmartCallQueue = new List<JsonObject>();
        public JsonObject AssistanceSeed;

        public void SeedAssistance() =>
            AssistanceSeed = JsonNode.Parse(File.ReadAllText(Path.Combine(Dir, "Seed", "assistance.json"))).AsObject();

        /// <summary>Opens a case for a request; its first event says the request was received.</summary>
        public Case OpenCase(JsonObject request, string smartCallId)
        {
            string id;
            do id = DateTime.UtcNow.Year + "BE" + RandomNumberGenerator.GetInt32(0, 1000000).ToString("000000");
            while (Cases.ContainsKey(id));
            var c = new Case { CidDos = id, Phone = Phone(Http.Str(Http.Get(request, "phoneNumber"), "number")), Origin = Http.Str(request, "origin"),
                SmartCallId = smartCallId, Request = request };
            AddEvent(c, "001");
            Cases[id] = c;
            return c;
        }

        public void AddEvent(Case c, string type)
        {
            var t = DateTime.Now;
            c.Events.Add(new JsonObject { ["eventId"] = c.Events.Count + 1, ["eventType"] = type, ["eventDate"] = new JsonObject {
                ["year"] = t.Year, ["month"] = t.Month, ["day"] = t.Day, ["hour"] = t.Hour, ["minute"] = t.Minute, ["second"] = t.Second, ["millisecond"] = t.Millisecond } });
        }

        /// <summary>The newest open case of a phone (any written form), or null.</summary>
        public Case OpenCaseOf(string phone)
        {
            var n = Phone(phone);
            return n == null ? null : Cases.Values.Where(c => c.IsOpen && c.Phone == n).OrderBy(c => c.Created).LastOrDefault();
        }

        public static JsonObject Action(Case c) => new JsonObject
        {
            ["cidDos"] = c.CidDos, ["cidSeqAction"] = "1", ["codStatutMtrAct"] = c.Closed ? "CLOSED" : "OPEN",
            ["locationSinistre"] = Http.Get(c.Request, "location")?.DeepClone(), ["countPatrol"] = c.Patrol == null ? 0 : 1,
            ["events"] = new JsonArray(c.Events.Select(e => (JsonNode)e.DeepClone()).ToArray()), ["patrol"] = c.Patrol?.DeepClone()
        };

        /// <summary>The seeded country whose box holds the position (the first one listed wins), or null.</summary>
        public JsonNode CountryAt(double lat, double lng) =>
            AssistanceSeed["countries"].AsArray().FirstOrDefault(b => lat >= (double)b["south"] && lat <= (double)b["north"] && lng >= (double)b["west"] && lng <= (double)b["east"]);
    }
}
