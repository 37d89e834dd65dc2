// Stands in for the smaller modules' endpoints: on https://backend.example/ the dealers (api/Dealer), the push history
// (api/PushNotifications) and the travel-risk reports (api/hozint/ReportById); on https://appbackend.example/ the support
// requests (api/Assistance/SendSupportRequest[Anonymous]). An operator adds a notification with
// POST /__admin/notifications {Email, Type, Title, Message, cid_dos}.
using System;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace DorveNo.Backend.Hosts
{
    public static class Modules
    {
        public static void Map(WebApplication app, State st)
        {
            st.SeedModules();
            var g = app.MapGroup("/api").RequireHost("backend.example");

            // One of appId (white label) and skinId is -1; the other chooses the dealers.
            g.GetUser(st, "Dealer/GetDealers/{appId:int}/{skinId:int}", (c, u) =>
            {
                int appId = int.Parse((string)c.Request.RouteValues["appId"]), skinId = int.Parse((string)c.Request.RouteValues["skinId"]);
                st.FavoriteDealers.TryGetValue(u.Id, out var favorite);
                return Http.Ok(st.Dealers
                    .Where(d => skinId != -1 ? In(d["Skins"], skinId) : In(d["Apps"], appId))
                    .Select(d =>
                    {
                        var o = d.DeepClone().AsObject();
                        o.Remove("Apps");
                        o.Remove("Skins");
                        o["isFavoriteDealer"] = Http.Int(d, "DealerId") == favorite;
                        return o;
                    }).ToList());
            });

            g.GetUser(st, "Dealer/SetFavoriteDealer/{id:int}", (c, u) =>
            {
                int id = int.Parse((string)c.Request.RouteValues["id"]);
                if (!st.Dealers.Any(d => Http.Int(d, "DealerId") == id)) return Http.Fail("Unknown dealer " + id, "UnknownDealer");
                st.FavoriteDealers[u.Id] = id;
                return Http.Ok(true);
            });

            g.GetUser(st, "PushNotifications/GetNotificationHistoryList", (c, u) => Http.Ok(History(st, u)));

            g.GetUser(st, "PushNotifications/UpdateNotificationReadStatus/{id:long}", (c, u) =>
            {
                var n = st.Notifications.FirstOrDefault(x => x.UserId == u.Id && x.Id == long.Parse((string)c.Request.RouteValues["id"]));
                if (n == null) return Http.Fail("Unknown notification", "UnknownNotification");
                n.UnRead = false;
                return Http.Ok(History(st, u));
            });

            g.Get(st, "hozint/ReportById/{id}", c =>
                Http.Ok(st.Reports.TryGetValue((string)c.Request.RouteValues["id"], out var r) ? r : null));

            var a = app.MapGroup("/api/Assistance").RequireHost("appbackend.example");
            a.PostUser(st, "SendSupportRequest", (b, u) => Support(st, b, Http.Str(u.Profile, "Email")));
            a.Post(st, "SendSupportRequestAnonymous", (c, b) => Support(st, b, "anonymous"));

            app.Post(st, "/__admin/notifications", (c, b) =>
            {
                var u = st.UserByEmail(Http.Str(b, "Email"));
                if (u == null) return Results.NotFound();
                return Results.Json(new { st.Notify(u, Http.Int(b, "Type"), Http.Str(b, "Title"), Http.Str(b, "Message"), Http.Str(b, "cid_dos")).Id });
            });
        }

        static bool In(JsonNode list, int id) => (list as JsonArray)?.Any(x => (int)x == id) == true;

        static object History(State st, User u) => st.Notifications.Where(n => n.UserId == u.Id).Select(n => new
        {
            n.Id, n.Type, n.Message, n.Title, n.UnRead, n.CreationDate,
            AdditionalParameters = n.CidDos == null ? null : new { cid_dos = n.CidDos }
        }).ToList();

        static IResult Support(State st, JsonNode b, string from)
        {
            var message = Http.Str(b, "Message");
            if (string.IsNullOrWhiteSpace(message)) return Http.Fail("Empty message", "EmptyMessage");
            var attachment = Http.Str(b, "Attachment");
            st.SupportRequests.Add(new JsonObject { ["From"] = from, ["Message"] = message,
                ["AttachmentBytes"] = attachment == null ? 0 : Convert.FromBase64String(attachment).Length, ["Received"] = DateTime.UtcNow });
            st.Send("E-mail to support from " + from + ": " + message);
            return Http.Ok(true);
        }
    }
}
