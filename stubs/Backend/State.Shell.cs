// Stands in for the backend's travel-content stores: countries and their travel details, survival guides and the
// reports not from Hozint (Seed/travel.json, the last joined to the Reports of State.Modules.cs), each user's
// notification reports; and for what its operators do: edit a white label's settings, which the app then gets
// through MustUpdateResources, and push a user's notification reports to the devices registered with SaveTokenAndOS.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace DorveNo.Backend
{
    public partial class State
    {
        public JsonObject Travel;
        public readonly Dictionary<string, JsonArray> NotificationReports = new Dictionary<string, JsonArray>();

        public void SeedTravel()
        {
            Travel = JsonNode.Parse(File.ReadAllText(Path.Combine(Dir, "Seed", "travel.json"))).AsObject();
            foreach (var r in Travel["reports"].AsArray())
                Reports[Http.Str(r, "ID")] = r.DeepClone().AsObject();
        }

        /// <summary>A copy of the items in one language (0 en, 1 nl, 2 fr): each {en, nl, fr} text becomes that text.</summary>
        public static JsonArray InLanguage(IEnumerable<JsonNode> items, int lang) =>
            new JsonArray(items.Select(x => InLanguage(x, lang)).ToArray());

        static JsonNode InLanguage(JsonNode n, int lang) => n switch
        {
            JsonObject o when o.ContainsKey("en") => o[lang == 1 ? "nl" : lang == 2 ? "fr" : "en"]?.DeepClone(),
            JsonObject o => new JsonObject(o.Select(p => KeyValuePair.Create(p.Key, InLanguage(p.Value, lang)))),
            _ => n?.DeepClone()
        };

        /// <summary>Changes a white label's settings (every version) as its operator does; the app's next MustUpdateResources says so.</summary>
        public void EditWhiteLabel(int id, Action<JsonNode> change)
        {
            lock (this)
                foreach (var w in WhiteLabels.Where(w => w.Id == id))
                {
                    change(w.Settings);
                    w.Modified = DateTime.UtcNow;
                }
        }

        /// <summary>Adds a notification report (NotificationReportDTO form) for a user and pushes it to each device the user registered.</summary>
        public void AddNotificationReport(User u, JsonObject report)
        {
            lock (this)
            {
                (NotificationReports.TryGetValue(u.Id, out var list) ? list : NotificationReports[u.Id] = new JsonArray()).Add(report);
                foreach (var d in u.Devices)
                    Send($"Push to {Http.Str(d, "OS")} device {Http.Str(d, "NotificationToken")}: {Http.Str(report, "TextEN")} [NotificationReport {Http.Str(report, "IdTrip")}]");
            }
        }
    }
}
