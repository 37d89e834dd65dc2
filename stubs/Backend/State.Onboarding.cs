// Stands in for the stores behind onboarding: the form service's texts, the customer register that registration looks
// numbers up in, the members' promotion contracts, and the identity provider (itsme) with its people, pending sign-ins
// and one-use authorization codes. Seed data comes from Seed/onboarding.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace DorveNo.Backend
{
    public partial class State
    {
        public JsonObject FormTexts;
        public List<JsonObject> Customers;
        /// <summary>Members' promotion contracts by "promoId/customerNumber".</summary>
        public readonly Dictionary<string, JsonObject> Contracts = new Dictionary<string, JsonObject>();
        /// <summary>The identity provider's people (sub by e-mail), sign-ins started (redirect by state), codes issued.</summary>
        public readonly Dictionary<string, string> ItsmeSubs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public readonly Dictionary<string, string> ItsmeStarts = new Dictionary<string, string>();
        public readonly Dictionary<string, (JsonObject User, DateTime Expires)> ItsmeCodes = new Dictionary<string, (JsonObject, DateTime)>();

        public void SeedOnboarding()
        {
            if (FormTexts != null) return;
            var seed = JsonNode.Parse(File.ReadAllText(Path.Combine(Dir, "Seed", "onboarding.json")));
            FormTexts = seed["formTexts"].AsObject();
            Customers = seed["customers"].AsArray().Select(c => c.AsObject()).ToList();
            foreach (var c in Customers)
                foreach (var p in c["promos"]?.AsObject() ?? new JsonObject())
                    Contracts[p.Key + "/" + c["customerNumber"]] = new JsonObject
                    {
                        ["contractID"] = Http.Str(p.Value, "contractID"), ["BPNumber"] = Http.Str(c, "customerNumber"),
                        ["EmailAddress"] = Http.Str(c, "email"), ["FirstName"] = Http.Str(c, "firstName"), ["LastName"] = Http.Str(c, "lastName"),
                        ["install"] = Http.Str(p.Value, "install"), ["Gift"] = Http.Str(p.Value, "Gift")
                    };
        }

        public JsonObject CustomerByPhone(string phone) =>
            Phone(phone) is string n ? Customers.FirstOrDefault(c => Phone(Http.Str(c, "phone")) == n) : null;
    }
}
