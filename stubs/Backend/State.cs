// Stands in for the backend servers' stores: accounts and profiles, the one registry of issued tokens, SMS codes,
// white-label settings, and the outbox where what a real server sends out (SMS, e-mail, push) is written.
// Seed data (what an operator would have set up) comes from Seed/backend.json and the files it names.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Http;

namespace DorveNo.Backend
{
    public class Token
    {
        public string Value, Kind, Subject;
        public DateTime? Expires;
    }

    public class User
    {
        public string Id, Salt, Hash, ExternalId;
        public JsonObject Profile;
        public bool DoubleAuthPassed;
        public List<JsonObject> Devices = new List<JsonObject>();
    }

    public class WhiteLabel
    {
        public int Id;
        public string Version, Skin;
        public DateTime Modified;
        public JsonNode Settings;
    }

    public partial class State
    {
        public readonly string Dir;
        public readonly List<string> Outbox = new List<string>();
        public readonly Dictionary<string, Token> Tokens = new Dictionary<string, Token>();
        public readonly Dictionary<string, User> Users = new Dictionary<string, User>();
        public readonly Dictionary<string, (string Code, DateTime Expires)> Codes = new Dictionary<string, (string, DateTime)>();
        public readonly HashSet<string> VerifiedPhones = new HashSet<string>();
        public readonly Dictionary<string, JsonObject> Registering = new Dictionary<string, JsonObject>();
        public readonly List<WhiteLabel> WhiteLabels = new List<WhiteLabel>();
        public readonly HashSet<string> Clients, Tenants;
        public readonly JsonObject Texts;

        public State(string dir)
        {
            Dir = dir;
            var seed = JsonNode.Parse(File.ReadAllText(Path.Combine(dir, "Seed", "backend.json")));
            Clients = seed["clients"].AsArray().Select(x => (string)x).ToHashSet();
            Tenants = seed["tenants"].AsArray().Select(x => (string)x).ToHashSet();
            Texts = seed["texts"].AsObject();
            foreach (var w in seed["whiteLabels"].AsArray())
                WhiteLabels.Add(new WhiteLabel
                {
                    Id = (int)w["whiteLabelIdentifier"],
                    Version = (string)w["version"],
                    Skin = (string)w["skin"],
                    Modified = DateTime.UtcNow,
                    Settings = JsonNode.Parse(File.ReadAllText(Path.Combine(dir, "Seed", (string)w["file"])))
                });
            foreach (var u in seed["users"].AsArray())
            {
                var p = u.DeepClone().AsObject();
                var user = CreateUser(p, (string)p["Password"]);
                user.Profile["IsTester"] = (bool?)u["IsTester"] ?? false;
                user.Profile["Skins"] = u["Skins"]?.DeepClone();
            }
        }

        /// <summary>Writes what a real server would send out (SMS, e-mail, push) to the log, one line each.</summary>
        public void Send(string line)
        {
            lock (Outbox) Outbox.Add(line);
            Console.WriteLine(line);
        }

        public Token Issue(string kind, string subject, TimeSpan? life = null)
        {
            var t = new Token { Value = RandomText(32), Kind = kind, Subject = subject, Expires = DateTime.UtcNow + life };
            Tokens[t.Value] = t;
            return t;
        }

        /// <summary>The bearer token of the request: (true, null) without one, (false, null) for one not issued here.</summary>
        public (bool Known, Token Token) Bearer(HttpContext c)
        {
            string h = c.Request.Headers.Authorization;
            if (string.IsNullOrEmpty(h)) return (true, null);
            var v = h.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? h.Substring(7).Trim() : h.Trim();
            if (Tokens.TryGetValue(v, out var t) && (t.Expires == null || t.Expires > DateTime.UtcNow)) return (true, t);
            return (false, null);
        }

        /// <summary>The signed-in user of the request, or null when the bearer is missing or not an identity token issued here.</summary>
        public User Caller(HttpContext c)
        {
            var (_, t) = Bearer(c);
            return t != null && t.Kind == "identity" && Users.TryGetValue(t.Subject, out var u) ? u : null;
        }

        public User CreateUser(JsonObject profile, string password)
        {
            var u = new User { Id = RandomText(12), Profile = profile };
            profile.Remove("Password");
            profile.Remove("ConfirmPassword");
            profile["HashedId"] = u.Id;
            profile["CreationDate"] = DateTime.UtcNow;
            profile["TwoFactorEnabled"] = false;
            profile["IsTester"] = false;
            profile["Skins"] = null;
            profile["Vehicles"] ??= new JsonArray();
            profile["Phones"] = Phones(profile["Phones"]);
            if (!string.IsNullOrEmpty(password)) SetPassword(u, password);
            Users[u.Id] = u;
            return u;
        }

        public void SetPassword(User u, string password)
        {
            u.Salt = RandomText(12);
            u.Hash = HashOf(u.Salt, password);
        }

        public bool CheckPassword(User u, string password) =>
            u.Hash != null && password != null && u.Hash == HashOf(u.Salt, password);

        static string HashOf(string salt, string password) =>
            Convert.ToBase64String(Rfc2898DeriveBytes.Pbkdf2(password, Encoding.UTF8.GetBytes(salt), 10000, HashAlgorithmName.SHA256, 32));

        /// <summary>A phone list as stored: numbers in international form, an id each, verified when proven by a code.</summary>
        public JsonArray Phones(JsonNode list, JsonNode before = null)
        {
            var result = new JsonArray();
            foreach (var p in list as JsonArray ?? new JsonArray())
            {
                var number = Phone(Http.Str(p, "number")) ?? Http.Str(p, "number");
                result.Add(new JsonObject
                {
                    ["id"] = Http.Str(p, "id") ?? Http.Str((before as JsonArray)?.FirstOrDefault(o => Http.Str(o, "number") == number), "id") ?? RandomText(8),
                    ["number"] = number,
                    ["numberTypeEnum"] = Http.Str(p, "numberTypeEnum") ?? NumberType(number),
                    ["isVerified"] = Http.Int(p, "isVerified") == 1 || VerifiedPhones.Contains(number) ? 1 : 0
                });
            }
            return result;
        }

        public User UserByEmail(string email) =>
            string.IsNullOrWhiteSpace(email) ? null
            : Users.Values.FirstOrDefault(u => string.Equals(Http.Str(u.Profile, "Email"), email.Trim(), StringComparison.OrdinalIgnoreCase));

        public User UserByPhone(string phone)
        {
            var n = Phone(phone);
            return n == null ? null : Users.Values.FirstOrDefault(u =>
                (u.Profile["Phones"] as JsonArray ?? new JsonArray()).Any(p => Phone(Http.Str(p, "number")) == n));
        }

        /// <summary>Makes a 4-digit code for a purpose and sends it by SMS to the number.</summary>
        public void SendCode(string key, string phone)
        {
            var code = RandomNumberGenerator.GetInt32(0, 10000).ToString("0000");
            Codes[key] = (code, DateTime.UtcNow.AddMinutes(10));
            Send("SMS to " + phone + ": code " + code);
        }

        public bool UseCode(string key, string code)
        {
            if (!Codes.TryGetValue(key, out var c) || c.Expires < DateTime.UtcNow || c.Code != (code ?? "").Trim()) return false;
            Codes.Remove(key);
            return true;
        }

        /// <summary>A text of Seed/backend.json "texts" in the language of LanguageId (0 en, 1 nl, 2 fr).</summary>
        public string Text(string key, int languageId) =>
            (string)Texts[key]?[languageId == 1 ? "nl" : languageId == 2 ? "fr" : "en"] ?? key;

        /// <summary>
        /// A phone number in international form: "0470 12 34 56" and "0032470123456" give "+32470123456"; a "+" that
        /// arrived as a space (" 32...") is put back. Null when it is not a phone number.
        /// </summary>
        public static string Phone(string raw)
        {
            if (string.IsNullOrWhiteSpace(raw)) return null;
            var s = Regex.Replace(raw, @"[\s./()-]", "");
            if (s.StartsWith("00")) s = "+" + s.Substring(2);
            else if (s.StartsWith("0")) s = "+32" + s.Substring(1);
            else if (!s.StartsWith("+")) s = "+" + s;
            return Regex.IsMatch(s, @"^\+32\d{8,9}$") || Regex.IsMatch(s, @"^\+(?!32)[1-9]\d{7,14}$") ? s : null;
        }

        public static string NumberType(string number) =>
            number != null && Regex.IsMatch(number, @"^\+324\d{8}$|^\+(?!32)") ? "MOBILE" : "FIXED";

        public static string RandomText(int bytes) =>
            Convert.ToBase64String(RandomNumberGenerator.GetBytes(bytes)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
    }
}
