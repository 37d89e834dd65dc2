// Stands in for https://api.example/webform-experience/v1/dataCheckAndFormat, the form service every screen asks to check
// and format its fields (MulesoftOperations.CheckForm, with the token of backend.example api/Account/GetMT/{env}).
// Each field comes back with its value formatted and, when it fails, result 1 and a message in the form's language
// (texts in Seed/onboarding.json "formTexts").
using System;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace DorveNo.Backend.Hosts
{
    public static class FormCheck
    {
        const string Name = @"^[\p{L} ,.'-]+$";

        public static void Map(WebApplication app, State st)
        {
            st.SeedOnboarding();
            app.MapGroup("/").RequireHost("api.example").Post(st, "webform-experience/v1/dataCheckAndFormat", (c, b) =>
            {
                if (st.Bearer(c).Token?.Kind != "mulesoft") return Http.Unauthorized();
                var forms = new JsonArray();
                foreach (var f in Http.Get(b, "forms") as JsonArray ?? new JsonArray())
                {
                    var lang = Http.Str(f, "language") ?? "en";
                    var fields = new JsonArray();
                    foreach (var x in Http.Get(f, "fields") as JsonArray ?? new JsonArray())
                    {
                        var (value, error) = Check(Http.Str(x, "type"), Http.Str(x, "value"), Http.Int(x, "mandatory") == 1);
                        fields.Add(new JsonObject
                        {
                            ["result"] = error == null ? 0 : 1, ["fieldId"] = Http.Str(x, "fieldId"), ["type"] = Http.Str(x, "type"),
                            ["value"] = value, ["mandatory"] = Http.Int(x, "mandatory"),
                            ["message"] = error == null ? null : (string)st.FormTexts[error]?[lang] ?? (string)st.FormTexts[error]?["en"]
                        });
                    }
                    forms.Add(new JsonObject { ["formId"] = Http.Int(f, "formId"), ["result"] = fields.Any(x => (int)x["result"] != 0) ? 1 : 0, ["fields"] = fields });
                }
                return Results.Content(new JsonObject { ["forms"] = forms }.ToJsonString(), "application/json");
            });
        }

        /// <summary>The formatted value of a field and the key of its error text, null when it passes.</summary>
        static (string, string) Check(string type, string raw, bool mandatory)
        {
            var v = raw?.Trim() ?? "";
            if (v.Length == 0) return (v, mandatory ? "mandatory" : null);
            switch (type)
            {
                case "email":
                    v = v.ToLowerInvariant();
                    return (v, Regex.IsMatch(v, @"^[^@\s]+@[^@\s]+\.[a-z]{2,}$") ? null : "email");
                case "mobilePhone":
                case "fixPhone":
                    var n = State.Phone(v);
                    return (n ?? v, n == null || type == "mobilePhone" && State.NumberType(n) != "MOBILE" ? "phone" : null);
                case "firstName":
                case "lastName":
                    v = Regex.Replace(v, @"\s+", " ");
                    v = CultureInfo.InvariantCulture.TextInfo.ToUpper(v[0]) + v.Substring(1);
                    return (v, Regex.IsMatch(v, Name) ? null : "name");
                case "password":
                    return (raw, raw.Length >= 8 && raw.Any(char.IsLetter) && raw.Any(char.IsDigit) ? null : "password");
                case "numeric":
                    return (v, v.All(char.IsDigit) ? null : "format");
                case "postalZip":
                    return (v, Regex.IsMatch(v, @"^\d{4}$") ? null : "format");
                case "birthDate":
                    return (v, DateTime.TryParse(v, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) && d < DateTime.Today ? null : "format");
                default:
                    return (v, null);
            }
        }
    }
}
