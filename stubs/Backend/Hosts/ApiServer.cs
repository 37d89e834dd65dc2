// Stands in for https://api-server.example/: the touring token (api/Account/GetTT/{client_id}) and the white-label
// settings the app's shell downloads at start (api/WhiteLabel/v2/...), with the files (images, pages) those settings point at.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace DorveNo.Backend.Hosts
{
    /// <summary>
    /// Maps api-server.example routes onto the shared State: a one-hour touring token for a known
    /// client, white-label settings found by id and version or by skin, and files read from
    /// Seed/files.
    /// </summary>
    public static class ApiServer
    {
        public static void Map(WebApplication app, State st)
        {
            var g = app.MapGroup("/").RequireHost("api-server.example");

            g.Get(st, "api/Account/GetTT/{client}", c =>
            {
                var client = (string)c.Request.RouteValues["client"];
                if (!st.Clients.Contains(client)) return Http.Fail("Unknown client " + client, "UnknownClient");
                return Http.Ok(new { access_token = st.Issue("touring", client, TimeSpan.FromHours(1)).Value, token_type = "Bearer" });
            });

            g.Post(st, "api/WhiteLabel/v2/MustUpdateResources", (c, b) =>
            {
                var w = Find(st, Http.Int(b, "whiteLabelIdentifier"), Http.Str(b, "versionNumber"));
                DateTime.TryParse(Http.Str(b, "lastUpdate"), CultureInfo.InvariantCulture,
                    DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out var last);
                return Http.Ok(w != null && w.Modified > last);
            });

            g.Get(st, "api/WhiteLabel/v2/GetResources/{id:int}/{version}", c =>
                Http.Ok(Find(st, int.Parse((string)c.Request.RouteValues["id"]), ((string)c.Request.RouteValues["version"]).Replace('_', '.'))?.Settings));

            g.Post(st, "api/WhiteLabel/v2/GetResourcesFromSkin", (c, b) =>
                Http.Ok(st.WhiteLabels.FirstOrDefault(w => string.Equals(w.Skin, Http.Str(b, "whiteLabelSkinIdentifier"), StringComparison.OrdinalIgnoreCase))?.Settings));

            g.MapGet("WhiteLabel/files/{name}", (string name) =>
            {
                var file = Path.Combine(st.Dir, "Seed", "files", Path.GetFileName(name));
                return File.Exists(file) ? Results.File(File.ReadAllBytes(file), Path.GetExtension(file) switch { ".png" => "image/png", ".html" => "text/html; charset=utf-8", _ => "application/json" }) : Results.NotFound();
            });
        }

        /// <summary>The settings of a white label for an app version: the entry for that version, else the one for any version.</summary>
        static WhiteLabel Find(State st, int id, string version) =>
            st.WhiteLabels.FirstOrDefault(w => w.Id == id && w.Version == version) ?? st.WhiteLabels.FirstOrDefault(w => w.Id == id && w.Version == null);
    }
}
