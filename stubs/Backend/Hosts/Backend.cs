// Stands in for https://backend.example/: the account API (api/Account, as DorveNo.ServiceAgents' ProfileServiceAgents calls it)
// and the mulesoft token (api/Account/GetMT/{env}).
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace DorveNo.Backend.Hosts
{
    public static class Backend
    {
        static readonly string[] ServerOwned = { "HashedId", "Password", "ConfirmPassword", "CreationDate", "TwoFactorEnabled",
            "IsTester", "Skins", "Vehicles", "GDPROptions", "SynevelUuid", "SynevelPassEncrypted" };

        public static void Map(WebApplication app, State st)
        {
            var g = app.MapGroup("/api/Account").RequireHost("backend.example");

            g.Get(st, "GetMT/{env}", c =>
            {
                var env = (string)c.Request.RouteValues["env"];
                if (!st.Tenants.Contains(env)) return Http.Fail("Unknown environment " + env, "UnknownEnvironment");
                var t = st.Issue("mulesoft", env, TimeSpan.FromHours(1));
                return Http.Ok(new { access_token = t.Value, token_type = "Bearer", expires_in = 3600 });
            });

            g.Get(st, "CheckNumber", c =>
            {
                if (st.Bearer(c).Token == null) return Http.Unauthorized();
                var number = State.Phone(c.Request.Query["number"]);
                if (number == null) return Http.Ok(null);
                var known = st.UserByPhone(number)?.Profile["Phones"].AsArray().FirstOrDefault(p => State.Phone(Http.Str(p, "number")) == number);
                return Http.Ok(new { id = Http.Str(known, "id") ?? State.RandomText(8), number, numberTypeEnum = State.NumberType(number),
                    isVerified = st.VerifiedPhones.Contains(number) ? 1 : 0 });
            });

            g.Post(st, "Register", (c, b) =>
            {
                if (b is not JsonObject p) return Http.Fail("No profile", "BadRequest");
                int lang = Http.Int(p, "LanguageId");
                var email = Http.Str(p, "Email")?.Trim();
                bool social = new[] { "IsGoogle", "IsFacebook", "IsApple", "IsItsMe" }.Any(k => Http.Bool(p, k));
                if (string.IsNullOrWhiteSpace(Http.Str(p, "FirstName"))) return Http.Ok(st.Text("EmptyFirstName", lang));
                if (string.IsNullOrWhiteSpace(Http.Str(p, "LastName"))) return Http.Ok(st.Text("EmptyLastName", lang));
                if (email == null || !Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$")) return Http.Ok(st.Text("InvalidEmail", lang));
                if (st.UserByEmail(email) != null) return Http.Ok(st.Text("ExistingEmail", lang));
                var password = Http.Str(p, "Password");
                if (!social && string.IsNullOrEmpty(password)) return Http.Ok(st.Text("EmptyPassword", lang));
                p["Email"] = email;
                var u = st.CreateUser(p.DeepClone().AsObject(), password);
                if (Http.Bool(p, "IsFacebook")) u.ExternalId = "Facebook:" + email.ToLowerInvariant();
                return Http.Ok("%#OK#%" + st.Issue("identity", u.Id).Value);
            });

            g.Post(st, "Login", (c, b) =>
            {
                var u = st.UserByEmail(Http.Str(b, "Email"));
                if (u == null) return Http.Fail("User unknown", "UserUnknown");
                if (!st.CheckPassword(u, Http.Str(b, "Password")))
                    return Http.Fail("The user name or password is incorrect.", "WrongPassword");
                var phone = (u.Profile["Phones"] as JsonArray)?.Select(p => Http.Str(p, "number")).FirstOrDefault(n => n != null);
                if (Http.Bool(u.Profile, "TwoFactorEnabled") && !u.DoubleAuthPassed && phone != null)
                {
                    st.SendCode("2fa:" + u.Id, phone);
                    return Http.Ok("DoubleAuthNeeded:" + u.Id);
                }
                u.DoubleAuthPassed = false;
                return Http.Ok(st.Issue("identity", u.Id).Value);
            });

            g.Post(st, "ValidateDoubleAuthCode", (c, b) =>
            {
                var id = Http.Str(b, "UserId") ?? "";
                if (!st.Users.TryGetValue(id, out var u) || !st.UseCode("2fa:" + id, Http.Str(b, "Code"))) return Http.Ok(false);
                u.DoubleAuthPassed = true;
                return Http.Ok(true);
            });

            g.GetUser(st, "GetProfile", (c, u) => Http.Ok(u.Profile));

            g.PostUser(st, "EditProfile", (b, u) =>
            {
                if (b is not JsonObject p) return Http.Ok(false);
                var email = Http.Str(p, "Email")?.Trim();
                if (email != null && st.UserByEmail(email) is User other && other != u) return Http.Ok(false);
                var before = u.Profile["Phones"];
                foreach (var kv in p.ToList())
                    if (!ServerOwned.Contains(kv.Key)) u.Profile[kv.Key] = kv.Value?.DeepClone();
                u.Profile["Phones"] = st.Phones(p["Phones"], before);
                return Http.Ok(true);
            });

            g.PostUser(st, "EnableTwoFactorAuth", (b, u) =>
            {
                u.Profile["TwoFactorEnabled"] = Http.Bool(b, "IsTwoFactorAuthEnabled");
                return Http.Ok("OK");
            });

            g.GetUser(st, "ValidateMemberId", (c, u) =>
            {
                bool member = !string.IsNullOrWhiteSpace(Http.Str(u.Profile, "MemberShipId"));
                if (member) { u.Profile["IsMember"] = true; u.Profile["IsNotMember"] = false; u.Profile["ContractType"] = 0; }
                return Http.Ok(member);
            });

            g.PostUser(st, "SaveGDPROptions", (b, u) =>
            {
                var saved = u.Profile["GDPROptions"] as JsonArray ?? new JsonArray();
                foreach (var o in b as JsonArray ?? new JsonArray())
                {
                    var old = saved.FirstOrDefault(x => Http.Str(x, "Code") == Http.Str(o, "Code"));
                    if (old != null) saved.Remove(old);
                    saved.Add(o.DeepClone());
                }
                u.Profile["GDPROptions"] = saved.DeepClone();
                return Http.Ok(true);
            });

            g.Post(st, "CreateOrUpdateUserRegistering", (c, b) =>
            {
                var pre = Http.Str(b, "PreUserId");
                if (string.IsNullOrEmpty(pre) || b is not JsonObject o) return Http.Ok(false);
                var userId = st.Registering.TryGetValue(pre, out var old) ? Http.Str(old, "UserId") : null;
                var steps = old?["Steps"]?.DeepClone() as JsonArray ?? new JsonArray();
                steps.Add(Http.Int(o, "Status"));
                st.Registering[pre] = o.DeepClone().AsObject();
                st.Registering[pre]["UserId"] ??= userId;
                st.Registering[pre]["Steps"] = steps;
                return Http.Ok(true);
            });

            g.PostUser(st, "LinkUserRegisteringToUser", (b, u) =>
            {
                var pre = Http.Str(b, "PreUserId");
                if (pre == null || !st.Registering.TryGetValue(pre, out var r)) return Http.Ok(false);
                r["UserId"] = u.Id;
                if (Http.Get(b, "Status") != null)
                {
                    r["Status"] = Http.Int(b, "Status");
                    (r["Steps"] as JsonArray)?.Add(Http.Int(b, "Status"));
                }
                return Http.Ok(true);
            });

            // The operator reads the pre-user records: GET /__admin/registering (steps in order, the account linked).
            app.Get(st, "/__admin/registering", c => Results.Json(st.Registering.Values.Select(r =>
            {
                var x = r.DeepClone().AsObject();
                x["Email"] = Http.Str(r, "UserId") is string id && st.Users.TryGetValue(id, out var u) ? Http.Str(u.Profile, "Email") : null;
                return x;
            }).ToArray()));

            g.PostUser(st, "ChangePassword", (b, u) =>
            {
                if (!st.CheckPassword(u, Http.Str(b, "OldPassword"))) return Http.Fail("OldPasswordIncorrect", "OldPasswordIncorrect");
                var pw = Http.Str(b, "NewPassword");
                if (string.IsNullOrEmpty(pw) || pw != Http.Str(b, "ConfirmPassword")) return Http.Ok(false);
                st.SetPassword(u, pw);
                return Http.Ok(true);
            });

            g.Post(st, "LostPassword", (c, b) =>
            {
                var u = st.UserByEmail(Http.Str(b, "Email"));
                if (u == null) return Http.Ok(false);
                var pw = State.RandomText(6);
                st.SetPassword(u, pw);
                st.Send("Mail to " + u.Profile["Email"] + ": password reset, temporary password " + pw);
                return Http.Ok(true);
            });

            g.PostUser(st, "SaveTokenAndOS", (b, u) =>
            {
                var token = Http.Str(b, "NotificationToken");
                u.Devices.RemoveAll(d => Http.Str(d, "NotificationToken") == token);
                u.Devices.Add(new JsonObject { ["NotificationToken"] = token, ["OS"] = Http.Str(b, "OS"), ["App"] = Http.Int(b, "App") });
                return Http.Ok(true);
            });

            // External (Facebook) sign-in: the app opens https://backend.example/{Url} in a web view and waits for a
            // redirect whose URL holds access_token=. The sign-in page here stands in for the provider's.
            g.Get(st, "ExternalLogins", c => Http.Ok(new[] { new { Name = "Facebook", State = "local",
                Url = "api/Account/ExternalLogin?provider=Facebook&response_type=token&client_id=self&redirect_uri=" +
                      Uri.EscapeDataString("https://backend.example/") + "&state=local" } }));

            g.Get(st, "ExternalLogin", c =>
            {
                var q = c.Request.Query;
                string provider = q["provider"], email = q["email"], redirect = q["redirect_uri"];
                if (string.IsNullOrWhiteSpace(email))
                    return Results.Content("<html><body><form method=\"get\"><input type=\"hidden\" name=\"provider\" value=\"" + WebUtility.HtmlEncode(provider) +
                        "\"/><input type=\"hidden\" name=\"redirect_uri\" value=\"" + WebUtility.HtmlEncode(redirect) +
                        "\"/>" + WebUtility.HtmlEncode(provider) + " e-mail: <input name=\"email\"/><button>Sign in</button></form></body></html>", "text/html");
                var ext = provider + ":" + email.Trim().ToLowerInvariant();
                var u = st.Users.Values.FirstOrDefault(x => x.ExternalId == ext);
                var t = u != null ? st.Issue("identity", u.Id) : st.Issue("external", ext, TimeSpan.FromHours(1));
                return Results.Redirect((redirect ?? "https://backend.example/") + "#access_token=" + t.Value + "&token_type=bearer&expires_in=3600");
            });

            g.Get(st, "IsRegistered", c =>
            {
                var (known, t) = st.Bearer(c);
                return t == null ? Http.Unauthorized() : Http.Ok(t.Kind == "identity");
            });

            g.Post(st, "RegisterExternal", (c, b) =>
            {
                var (_, t) = st.Bearer(c);
                if (t == null || t.Kind != "external" && t.Kind != "identity") return Http.Unauthorized();
                if (t.Kind == "identity") return Http.Ok(new { Access_token = t.Value, Token_type = "bearer" });
                var email = t.Subject.Substring(t.Subject.IndexOf(':') + 1);
                var u = st.UserByEmail(email) ?? st.CreateUser(new JsonObject { ["Email"] = email, ["IsFacebook"] = true }, null);
                u.ExternalId = t.Subject;
                u.Profile["IsFacebook"] = true;
                return Http.Ok(new { Access_token = st.Issue("identity", u.Id).Value, Token_type = "bearer", Email = email });
            });

            g.Post(st, "SendVerificationCode", (c, b) =>
            {
                var phone = State.Phone(Http.Str(b, "Phone"));
                if (phone == null) return Http.Ok(false);
                st.SendCode("verify:" + phone, phone);
                return Http.Ok(true);
            });

            g.Post(st, "VerifyCode", (c, b) =>
            {
                var (known, t) = st.Bearer(c);
                if (!known) return Http.Unauthorized();
                var phone = State.Phone(Http.Str(b, "Phone"));
                if (phone == null || !st.UseCode("verify:" + phone, Http.Str(b, "Code"))) return Http.Ok(false);
                st.VerifiedPhones.Add(phone);
                // The signed-in user's account gets the number, verified.
                if (st.Caller(c) is User u)
                {
                    var phones = u.Profile["Phones"].DeepClone().AsArray();
                    if (!phones.Any(p => State.Phone(Http.Str(p, "number")) == phone)) phones.Add(new JsonObject { ["number"] = phone });
                    u.Profile["Phones"] = st.Phones(phones, u.Profile["Phones"]);
                }
                return Http.Ok(true);
            });

            g.Post(st, "AskSmsTokenCode", (c, b) =>
            {
                var phone = State.Phone(Http.Str(b, "Phone"));
                if (st.UserByPhone(phone) == null) return Http.Fail("User unknown", "UserUnknown");
                st.SendCode("login:" + phone, phone);
                return Http.Ok(true);
            });

            g.Post(st, "RetrieveSmsToken", (c, b) =>
            {
                var phone = State.Phone(Http.Str(b, "Phone"));
                var u = st.UserByPhone(phone);
                if (u == null) return Http.Fail("User unknown", "UserUnknown");
                if (!st.UseCode("login:" + phone, Http.Str(b, "Code"))) return Http.Fail("Wrong code", "WrongCode");
                st.VerifiedPhones.Add(phone);
                return Http.Ok(st.Issue("identity", u.Id).Value);
            });

            g.Post(st, "CheckGoogleToken", (c, b) =>
            {
                var (sub, email) = IdToken(Http.Str(b, "IdToken"));
                var u = st.Users.Values.FirstOrDefault(x => sub != null && Http.Str(x.Profile, "GoogleId") == sub)
                        ?? (st.UserByEmail(email) is User e && Http.Bool(e.Profile, "IsGoogle") ? e : null);
                if (u == null) return Http.Fail("UserUnknownGoogle", "UserUnknownGoogle");
                u.Profile["GoogleId"] ??= sub;
                return Http.Ok(st.Issue("identity", u.Id).Value);
            });

            g.Post(st, "CheckFacebookToken", (c, b) =>
            {
                var (sub, email) = IdToken(Http.Str(b, "Token"));
                var u = st.Users.Values.FirstOrDefault(x => x.ExternalId == "Facebook:" + (email ?? sub)?.ToLowerInvariant());
                return u == null ? Http.Fail("UserUnknownFacebook", "UserUnknownFacebook") : Http.Ok(st.Issue("identity", u.Id).Value);
            });

            g.Post(st, "AppleLogin", (c, b) =>
            {
                var id = Http.Str(b, "UserId");
                var email = Http.Str(b, "Email");
                var u = st.Users.Values.FirstOrDefault(x => id != null && Http.Str(x.Profile, "AppleId") == id) ?? st.UserByEmail(email);
                if (u == null) return Http.Fail("UserUnknownApple:" + email, "UserUnknownApple");
                u.Profile["AppleId"] = id;
                u.Profile["IsApple"] = true;
                return Http.Ok(st.Issue("identity", u.Id).Value);
            });

            g.PostUser(st, "SendMail", (b, u) => Mail(st, b, Http.Str(u.Profile, "Email")));
            g.Post(st, "SendMailAnonymous", (c, b) => Mail(st, b, null));

            g.Get(st, "GetCustomerInfo", c =>
            {
                if (st.Bearer(c).Token == null) return Http.Unauthorized();
                if (st.CustomerByPhone(c.Request.Query["number"]) is JsonObject k)
                    return Http.Ok(new { id = Http.Str(k, "customerNumber"), customerNumber = Http.Str(k, "customerNumber"), memberNumber = Http.Str(k, "customerNumber"),
                        lastName = Http.Str(k, "lastName"), firstName = Http.Str(k, "firstName"), genderEnum = Http.Str(k, "genderEnum"),
                        preferredLanguageEnum = Http.Str(k, "preferredLanguageEnum"), email = Http.Str(k, "email") });
                var u = st.UserByPhone(c.Request.Query["number"]);
                if (u == null) return Http.Ok(null);
                var p = u.Profile;
                int lang = Http.Int(p, "LanguageId");
                return Http.Ok(new { id = u.Id, externalId = (string)null, customerNumber = u.Id, memberNumber = Http.Str(p, "MemberShipId"),
                    lastName = Http.Str(p, "LastName"), firstName = Http.Str(p, "FirstName"), otherName = (string)null, genderEnum = Http.Str(p, "Gender"),
                    birthday = (object)null, preferredLanguageEnum = lang == 1 ? "NL" : lang == 2 ? "FR" : "EN", email = Http.Str(p, "Email") });
            });
        }

        static IResult Mail(State st, JsonNode b, string from)
        {
            var to = Http.Str(b, "emailRecipient");
            if (string.IsNullOrWhiteSpace(to)) return Http.Ok(false);
            st.Send("Mail to " + to + ": " + Http.Str(b, "emailTitle") + " - " + Http.Str(b, "emailText") + (from == null ? "" : " (from " + from + ")"));
            return Http.Ok(true);
        }

        /// <summary>
        /// Reads a sign-in provider's id token without checking its signature (a local stand-in): a JWT gives its
        /// "sub" and "email" claims; any other text is taken as the subject itself.
        /// </summary>
        static (string Sub, string Email) IdToken(string token)
        {
            if (string.IsNullOrWhiteSpace(token)) return (null, null);
            var parts = token.Split('.');
            if (parts.Length == 3)
                try
                {
                    var s = parts[1].Replace('-', '+').Replace('_', '/');
                    var claims = JsonNode.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(s.PadRight(s.Length + (4 - s.Length % 4) % 4, '='))));
                    return (Http.Str(claims, "sub"), Http.Str(claims, "email"));
                }
                catch (Exception e) when (e is FormatException || e is JsonException) { }
            return (token.Trim(), token.Contains('@') ? token.Trim() : null);
        }
    }
}
