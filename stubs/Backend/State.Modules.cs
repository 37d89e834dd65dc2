// Stands in for the backend stores of the smaller modules: dealers per white label or skin with each user's favourite,
// the push-notification history per user (read or not), the support requests received and the travel-risk (hozint)
// reports. Dealers, reports and first notifications are what an operator set up: Seed/modules.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace DorveNo.Backend
{
    public class PushNotification
    {
        public long Id;
        public string UserId, Title, Message, CidDos;
        public int Type;
        public bool UnRead = true;
        public DateTime CreationDate;
    }

    public partial class State
    {
        public readonly List<JsonObject> Dealers = new List<JsonObject>();
        public readonly Dictionary<string, int> FavoriteDealers = new Dictionary<string, int>();
        public readonly List<PushNotification> Notifications = new List<PushNotification>();
        public readonly List<JsonObject> SupportRequests = new List<JsonObject>();
        public readonly Dictionary<string, JsonObject> Reports = new Dictionary<string, JsonObject>();

        public void SeedModules()
        {
            var seed = JsonNode.Parse(File.ReadAllText(Path.Combine(Dir, "Seed", "modules.json")));
            Dealers.AddRange(seed["dealers"].AsArray().Select(d => d.DeepClone().AsObject()));
            foreach (var r in seed["reports"].AsArray())
                Reports[Http.Str(r, "ID")] = r.DeepClone().AsObject();
            foreach (var n in seed["notifications"].AsArray())
            {
                var u = UserByEmail(Http.Str(n, "Email"));
                if (u != null)
                    Notify(u, Http.Int(n, "Type"), Http.Str(n, "Title"), Http.Str(n, "Message"), Http.Str(n, "cid_dos"), !Http.Bool(n, "Read"))
                        .CreationDate -= TimeSpan.FromHours(Http.Int(n, "HoursAgo"));
            }
        }

        /// <summary>Adds a notification to the user's history and pushes it to the user and each device the user registered (the log).</summary>
        public PushNotification Notify(User u, int type, string title, string message, string cidDos = null, bool unread = true)
        {
            var n = new PushNotification { Id = Notifications.Count + 1, UserId = u.Id, Type = type, Title = title, Message = message,
                CidDos = cidDos, UnRead = unread, CreationDate = DateTime.UtcNow };
            Notifications.Add(n);
            if (unread)
            {
                Send("Push to " + Http.Str(u.Profile, "Email") + ": " + title);
                foreach (var d in u.Devices)
                    Send($"Push to {Http.Str(d, "OS")} device {Http.Str(d, "NotificationToken")}: {title} [Notification {n.Id}]");
            }
            return n;
        }
    }
}
