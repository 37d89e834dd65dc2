// Stands in for the reply envelope of the in-house backend hosts (ServiceResultData / ServiceResultMessage /
// ServiceResultCode) and small helpers to read the JSON bodies the app sends.
using System;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace DorveNo.Backend
{
    public static class Http
    {
        static readonly JsonSerializerOptions Plain = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        static IResult Envelope(int status, object data, string message, string code)
        {
            var o = new JsonObject
            {
                ["ServiceResultData"] = data == null ? null : JsonSerializer.SerializeToNode(data),
                ["ServiceResultMessage"] = message,
                ["ServiceResultCode"] = code
            };
            return Results.Content(o.ToJsonString(Plain), "application/json", null, status);
        }

        public static IResult Ok(object data) => Envelope(200, data, null, "OK");

        public static IResult Fail(string message, string code) => Envelope(400, null, message, code);

        public static IResult Unauthorized() => Results.StatusCode(401);

        /// <summary>A POST endpoint: the JSON body is read, then the handler runs under the state's lock.</summary>
        public static void Post(this IEndpointRouteBuilder g, State st, string path, Func<HttpContext, JsonNode, IResult> f) =>
            g.MapPost(path, async (HttpContext c) => { var b = await Body(c); lock (st) return f(c, b); });

        public static void Get(this IEndpointRouteBuilder g, State st, string path, Func<HttpContext, IResult> f) =>
            g.MapGet(path, (HttpContext c) => { lock (st) return f(c); });

        /// <summary>As Post, for the signed-in user only: 401 without an identity token issued here.</summary>
        public static void PostUser(this IEndpointRouteBuilder g, State st, string path, Func<JsonNode, User, IResult> f) =>
            g.Post(st, path, (c, b) => st.Caller(c) is User u ? f(b, u) : Unauthorized());

        public static void GetUser(this IEndpointRouteBuilder g, State st, string path, Func<HttpContext, User, IResult> f) =>
            g.Get(st, path, c => st.Caller(c) is User u ? f(c, u) : Unauthorized());

        public static async Task<JsonNode> Body(HttpContext c)
        {
            try { return await JsonNode.ParseAsync(c.Request.Body); }
            catch (JsonException) { return null; }
        }

        /// <summary>A property of a JSON object, by exact name first, then ignoring case.</summary>
        public static JsonNode Get(JsonNode n, string name)
        {
            if (n is not JsonObject o) return null;
            if (o.TryGetPropertyValue(name, out var v)) return v;
            return o.FirstOrDefault(p => string.Equals(p.Key, name, StringComparison.OrdinalIgnoreCase)).Value;
        }

        public static string Str(JsonNode n, string name)
        {
            var v = Get(n, name) as JsonValue;
            return v == null ? null : v.TryGetValue(out string s) ? s : v.ToJsonString();
        }

        public static int Int(JsonNode n, string name)
        {
            var s = Str(n, name);
            return int.TryParse(s, out var i) ? i : 0;
        }

        public static bool Bool(JsonNode n, string name)
        {
            var v = Get(n, name) as JsonValue;
            return v != null && (v.TryGetValue(out bool b) ? b : v.TryGetValue(out int i) && i != 0);
        }
    }
}
