// Stands in for the travel content the app's shell refreshes: https://backend.example/ api/hozint/reports (the
// Reports store: Hozint's, or with "hozint": false the others), api/infosCountry (countries, travel details),
// api/NotificationReport (the user's) and https://api-server.example/ api/SurvivalGuides, from State.Shell.cs.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace DorveNo.Backend.Hosts
{
    public static class Shell
    {
        public static void Map(WebApplication app, State st)
        {
            st.SeedTravel();
            var g = app.MapGroup("/api").RequireHost("backend.example");
            g.Get(st, "hozint/reports/{hozint:bool}/{lang:int}", c => Http.Ok(State.InLanguage(
                st.Reports.Values.Where(r => (r["hozint"] == null || Http.Bool(r, "hozint")) == bool.Parse(Route(c, "hozint"))), Lang(c))));
            g.Get(st, "infosCountry/getCountries/{lang}", c => Http.Ok(State.InLanguage(st.Travel["countries"].AsArray(), Lang(c))));
            g.Get(st, "infosCountry/GetAllCountriesInfo/{lang:int}", c => Http.Ok(State.InLanguage(st.Travel["details"].AsArray(), Lang(c))));
            g.GetUser(st, "NotificationReport/Get", (c, u) => Http.Ok(st.NotificationReports.GetValueOrDefault(u.Id) ?? new JsonArray()));

            app.MapGroup("/api").RequireHost("api-server.example").Get(st, "SurvivalGuides/getAllSurvivalGuides/{lang}",
                c => Http.Ok(State.InLanguage(st.Travel["guides"].AsArray(), Lang(c))));
        }

        static string Route(HttpContext c, string name) => (string)c.Request.RouteValues[name];

        // The language as the app writes it in a path: 0, 1, 2 or en, nl, fr.
        static int Lang(HttpContext c) => Route(c, "lang") switch { "1" or "nl" => 1, "2" or "fr" => 2, _ => 0 };
    }
}
