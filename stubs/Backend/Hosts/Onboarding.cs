// Stands in for the onboarding endpoints Backend.cs lacks: on https://backend.example/ the itsme sign-in (api/Itsme:
// the authentication URL, the identity provider's own page, which stands in for the itsme app and sends the browser
// back with ?code=, and the code exchange); on https://api.roadclub.example/ and https://api.roadhelp.example/ the
// members' promotion contracts (web-claim/v1/promo/{promoId}?BPNumber=, read and saved). These answer without envelope.
// The operator runs a white label's promotion (promoAction of its settings).
using System;
using System.Linq;
using System.Net;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace DorveNo.Backend.Hosts
{
    public static class Onboarding
    {
        static readonly string[] Person = { "given_name", "family_name", "email", "phone_number", "gender", "birthdate" };

        public static void Map(WebApplication app, State st)
        {
            st.SeedOnboarding();
            var g = app.MapGroup("/api/Itsme").RequireHost("backend.example");

            g.Get(st, "Authentification", c =>
            {
                var state = State.RandomText(12);
                st.ItsmeStarts[state] = c.Request.Query["urlRedirect"];
                return Raw(new JsonObject { ["data"] = new JsonObject {
                    ["url"] = "https://backend.example/api/Itsme/Authorize?state=" + state + "&redirect_uri=UrlRedirectUrl",
                    ["redirectUrl"] = (string)c.Request.Query["urlRedirect"] } });
            });

            // The person confirms who they are (here: gives their details); the browser goes back to the app with a code.
            g.Get(st, "Authorize", c =>
            {
                var q = c.Request.Query;
                string state = q["state"], redirect = q["redirect_uri"], email = q["email"];
                if (state == null || !st.ItsmeStarts.ContainsKey(state)) return Results.BadRequest("Unknown sign-in");
                if (q.ContainsKey("cancel")) return Results.Redirect(redirect + "?error=access_denied");
                if (string.IsNullOrWhiteSpace(email))
                    return Results.Content("<html><body><form method=\"get\"><input type=\"hidden\" name=\"state\" value=\"" + WebUtility.HtmlEncode(state) +
                        "\"/><input type=\"hidden\" name=\"redirect_uri\" value=\"" + WebUtility.HtmlEncode(redirect) + "\"/>" +
                        string.Concat(Person.Select(p => p + ": <input name=\"" + p + "\"/><br/>")) +
                        "<button>Confirm</button> <button name=\"cancel\" value=\"1\">Cancel</button></form></body></html>", "text/html");
                st.ItsmeStarts.Remove(state);
                if (!st.ItsmeSubs.TryGetValue(email.Trim(), out var sub)) st.ItsmeSubs[email.Trim()] = sub = "itsme-" + State.RandomText(9);
                var user = new JsonObject
                {
                    ["Sub"] = sub, ["Gender"] = (string)q["gender"], ["Name"] = q["given_name"] + " " + q["family_name"],
                    ["Given_Name"] = (string)q["given_name"], ["Family_Name"] = (string)q["family_name"], ["Birthdate"] = (string)q["birthdate"],
                    ["Email"] = email.Trim(), ["phone_number"] = (string)q["phone_number"]
                };
                var code = State.RandomText(16);
                st.ItsmeCodes[code] = (user, DateTime.UtcNow.AddMinutes(5));
                return Results.Redirect(redirect + "?code=" + code);
            });

            // 1: a known person, signed in; 2: a new person, to register with the identity; 3: the code is not (or no longer) valid.
            g.Post(st, "Exchange", (c, b) =>
            {
                if (!st.ItsmeCodes.Remove(Http.Str(b, "AuthorizationCode") ?? "", out var issued) || issued.Expires < DateTime.UtcNow)
                    return Raw(new JsonObject { ["code"] = 3 });
                var sub = Http.Str(issued.User, "Sub");
                var u = st.Users.Values.FirstOrDefault(x => Http.Str(x.Profile, "ItsMeUserCode") == sub);
                return Raw(u != null ? new JsonObject { ["code"] = 1, ["token"] = st.Issue("identity", u.Id).Value }
                                     : new JsonObject { ["code"] = 2, ["user"] = issued.User });
            });

            var r = app.MapGroup("/web-claim/v1/promo").RequireHost("api.roadclub.example", "*.api.roadclub.example", "api.roadhelp.example", "*.api.roadhelp.example");
            r.Get(st, "{promo}", c => Contract(st, c) is JsonObject k ? Raw(k) : Results.NotFound());
            r.MapPut("{promo}", async (HttpContext c) =>
            {
                var b = await Http.Body(c);
                lock (st)
                {
                    if (Contract(st, c) is not JsonObject k) return Results.NotFound();
                    foreach (var f in new[] { "sentStreet", "sentHouseNumber", "sentBox", "sentPostalCode", "sentCity", "UseNewAddress", "install" })
                        k[f] = Http.Str(b, f);
                    st.Send("Post to " + k["FirstName"] + " " + k["LastName"] + ", " + k["sentStreet"] + " " + k["sentHouseNumber"] + ", " +
                            k["sentPostalCode"] + " " + k["sentCity"] + ": gift of promotion " + c.Request.RouteValues["promo"]);
                    return Raw(k);
                }
            });

            // The operator switches a white label's promotion on ({promoId, startDate, endDate, and any other promoAction
            // field}; dates default to today and 30 days on) or off (no promoId): POST /__operator/whitelabels/{id}/promotion.
            // Its texts stay in the white label's promoAction.
            app.Post(st, "/__operator/whitelabels/{id:int}/promotion", (c, b) =>
            {
                var id = int.Parse((string)c.Request.RouteValues["id"]);
                if (!st.WhiteLabels.Any(w => w.Id == id)) return Results.NotFound();
                JsonObject promo = null;
                st.EditWhiteLabel(id, s =>
                {
                    promo = s["promoAction"] as JsonObject ?? (JsonObject)(s["promoAction"] = new JsonObject());
                    if (string.IsNullOrEmpty(Http.Str(b, "promoId")))
                    {
                        foreach (var k in new[] { "promoId", "startDate", "endDate" }) promo.Remove(k);
                        return;
                    }
                    foreach (var p in (b as JsonObject).ToList()) promo[p.Key] = p.Value?.DeepClone();
                    promo["startDate"] ??= DateTime.Today.ToString("s");
                    promo["endDate"] ??= DateTime.Today.AddDays(30).ToString("s");
                });
                return Results.Json(promo);
            });
        }

        /// <summary>The contract of the member (BPNumber) for the promotion, for a caller holding a form-service token.</summary>
        static JsonObject Contract(State st, HttpContext c) =>
            st.Bearer(c).Token?.Kind == "mulesoft" && st.Contracts.TryGetValue(c.Request.RouteValues["promo"] + "/" + c.Request.Query["BPNumber"], out var k) ? k : null;

        static IResult Raw(JsonNode n) => Results.Content(n.ToJsonString(), "application/json");
    }
}
