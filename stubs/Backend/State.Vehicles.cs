// Stands in for the vehicle stores: the gateway's brand, model and VIN tables and its entitlements (Seed/vehicles.json),
// and the users' vehicles, kept in the profile's "Vehicles" list that GetProfile returns.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace DorveNo.Backend
{
    public partial class State
    {
        JsonObject _vehicleSeed;
        int _lastVehicleId;

        public JsonObject VehicleSeed => _vehicleSeed ??= JsonNode.Parse(File.ReadAllText(Path.Combine(Dir, "Seed", "vehicles.json"))).AsObject();

        public JsonArray VehiclesOf(User u) => u.Profile["Vehicles"] as JsonArray ?? (JsonArray)(u.Profile["Vehicles"] = new JsonArray());

        /// <summary>A new vehicle id, above every id stored in a profile.</summary>
        public int NewVehicleId()
        {
            var max = Users.Values.SelectMany(u => VehiclesOf(u)).Select(v => Http.Int(v, "Id")).DefaultIfEmpty(0).Max();
            return _lastVehicleId = Math.Max(_lastVehicleId, max) + 1;
        }

        public JsonObject Brand(string id) =>
            VehicleSeed["brands"].AsArray().FirstOrDefault(b => (string)b["id"] == id)?.DeepClone().AsObject();

        public JsonArray Models(string brandId) => VehicleSeed["models"][brandId ?? ""]?.DeepClone().AsArray() ?? new JsonArray();

        public static string Plate(string plate) => Regex.Replace(plate ?? "", "[^A-Za-z0-9]", "").ToUpperInvariant();

        /// <summary>The entitlements covering a VIN or a plate for an origin, with the status of today.</summary>
        public IEnumerable<JsonObject> Entitlements(string vin, string plate, string origin)
        {
            vin = vin?.Trim().ToUpperInvariant();
            plate = Plate(plate);
            foreach (var e in VehicleSeed["entitlements"].AsArray())
            {
                bool byVin = !string.IsNullOrEmpty(vin) && string.Equals((string)e["vin"], vin, StringComparison.OrdinalIgnoreCase);
                bool byPlate = plate != "" && Plate((string)e["plate"]) == plate;
                var origins = e["origins"] as JsonArray;
                if (!byVin && !byPlate || origins != null && !origins.Any(o => string.Equals((string)o, origin, StringComparison.OrdinalIgnoreCase)))
                    continue;
                var o = e.DeepClone().AsObject();
                o.Remove("origins");
                var end = DateTime.Parse((string)e["endDate"]);
                o["startDate"] = SimpleDate(DateTime.Parse((string)e["startDate"]));
                o["endDate"] = SimpleDate(end);
                o["statusEnum"] = end.Date >= DateTime.Today ? "ACTIVE" : "EXPIRED";
                yield return o;
            }
        }

        static JsonObject SimpleDate(DateTime d) => new JsonObject { ["year"] = d.Year, ["month"] = d.Month, ["day"] = d.Day };
    }
}
