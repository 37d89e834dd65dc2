// Stands in for the Xamarin.AppleSignIn sample library (not served): the signed-in account, its ID token (a JWT whose
// payload is read for real), and a sign-in that asks no one: the account is the ID token a run gives in
// DORVENO_APPLE_ID_TOKEN (and the name, "first;last", in DORVENO_APPLE_NAME); none given: the user cancelled, null.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace Xamarin.AppleSignIn
{
    public class AppleAccount
    {
        public JwtToken IdToken { get; set; }
        public string Email { get; set; }
        public string Name { get; set; }
        public string RealUserStatus { get; set; }
        public string UserId { get; set; }
    }

    public class JwtToken
    {
        public string Raw { get; set; }
        public IDictionary<string, object> Payload { get; set; }

        public static JwtToken Parse(string raw)
        {
            var part = raw.Split('.')[1].Replace('-', '+').Replace('_', '/');
            var json = Encoding.UTF8.GetString(Convert.FromBase64String(part.PadRight(part.Length + (4 - part.Length % 4) % 4, '=')));
            var payload = new Dictionary<string, object>();
            using (var doc = JsonDocument.Parse(json))
            {
                foreach (var claim in doc.RootElement.EnumerateObject())
                    payload[claim.Name] = claim.Value.ValueKind == JsonValueKind.String ? claim.Value.GetString() : claim.Value.GetRawText();
            }
            return new JwtToken { Raw = raw, Payload = payload };
        }
    }

    public class AppleSignInService
    {
        public Task<AppleAccount> SignInAsync()
        {
            var raw = Environment.GetEnvironmentVariable("DORVENO_APPLE_ID_TOKEN");
            if (string.IsNullOrEmpty(raw))
                return Task.FromResult<AppleAccount>(null);
            var token = JwtToken.Parse(raw);
            token.Payload.TryGetValue("real_user_status", out var status);
            return Task.FromResult(new AppleAccount
            {
                IdToken = token,
                Name = Environment.GetEnvironmentVariable("DORVENO_APPLE_NAME") ?? string.Empty,
                RealUserStatus = status?.ToString()
            });
        }

        public bool Callback(string url) => false;
    }
}
