// Stands in for the connected-car platform's store (behind api.connectmy.car and app-backend.example's ConnectMyCar
// API): car accounts, cars with their dongle (IMEI), the partner applications (Seed/connectedcar.json) and the opt-ins
// given to them, and the telemetry frames each dongle sends: what the operator posts for an IMEI (PostFrames). Trips are
// not stored: they are computed from the ignition, GPS and driving-behaviour frames of the IMEI. A tester's dongle
// (profile IsTester, as the seeded tester) that sent nothing yet gets, when linked, the frames a dongle plugged into the
// car would have sent (SeedFrames): two trips in the hours before, with GPS fixes, engine data flows, a sudden
// acceleration, a sharp turn and a sudden deceleration. The app asks for older engine data until it gets one record,
// so the engine tab waits until a vehicledata.VehicleDataFlow frame was posted.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace DorveNo.Backend
{
    public class CarAccount
    {
        public string Uuid, Email, Username, Salt, Hash, PasswordEncrypted;
        public JsonObject Data;
    }

    public class LinkedCar
    {
        public string Uuid, UserUuid, Imei, Plate, Vin, Make, Model, Color;
    }

    public class DongleFrame
    {
        public string Imei, Type;
        public long Time;
        public JsonObject Data;
    }

    public partial class State
    {
        public const string Interpreter = "be.connectedcar.interpreter.data.";
        public readonly List<CarAccount> CarAccounts = new List<CarAccount>();
        public readonly List<LinkedCar> LinkedCars = new List<LinkedCar>();
        public readonly List<DongleFrame> DongleFrames = new List<DongleFrame>();
        public readonly List<JsonObject> CarOptIns = new List<JsonObject>();
        readonly byte[] _carKey = RandomNumberGenerator.GetBytes(32);
        JsonArray _partnerApps;

        public JsonArray PartnerApps => _partnerApps ??=
            JsonNode.Parse(File.ReadAllText(Path.Combine(Dir, "Seed", "connectedcar.json")))["applications"].AsArray();

        /// <summary>A new account; without a password one is generated (mailed when asked), kept hashed and encrypted.</summary>
        public (CarAccount Account, string Password) CreateCarAccount(JsonNode user)
        {
            var password = Http.Str(user, "password");
            if (string.IsNullOrEmpty(password))
                password = PickChars("abcdefghijkmnopqrstuvwxyz", 3) + PickChars("0123456789", 1) + PickChars("ABCDEFGHJKLMNPQRSTUVWXYZ", 1) + PickChars("()@#$%&*-=", 1) + PickChars("abcdefghijkmnopqrstuvwxyz", 2);
            var a = new CarAccount { Uuid = Guid.NewGuid().ToString(), Email = Http.Str(user, "email")?.Trim(), Salt = RandomText(12) };
            a.Username = Http.Str(user, "username") ?? a.Email;
            a.Hash = HashOf(a.Salt, password);
            using (var aes = Aes.Create())
            {
                aes.Key = _carKey;
                a.PasswordEncrypted = Convert.ToBase64String(aes.IV.Concat(aes.EncryptCbc(Encoding.UTF8.GetBytes(password), aes.IV)).ToArray());
            }
            var now = DateTime.UtcNow;
            a.Data = new JsonObject
            {
                ["uuid"] = a.Uuid, ["username"] = a.Username, ["passwordEncrypted"] = a.PasswordEncrypted, ["email"] = a.Email,
                ["role"] = "USER", ["active"] = true, ["creationDate"] = now, ["modificationDate"] = now, ["isBlocked"] = false,
                ["mobile"] = Http.Str(user, "mobile"), ["language"] = Http.Str(user, "language"),
                ["firstName"] = Http.Str(user, "firstName"), ["lastName"] = Http.Str(user, "lastName"),
                ["_links"] = new JsonObject { ["self"] = new JsonObject { ["href"] = "https://api.connectmy.car/accounts/" + a.Uuid } }
            };
            CarAccounts.Add(a);
            if (Http.Bool(user, "sendConfirmationMail"))
                Send("Mail to " + a.Email + ": your connected-car account " + a.Username + ", password " + password);
            return (a, password);
        }

        public CarAccount CarAccountBy(string loginOrUuid) =>
            string.IsNullOrWhiteSpace(loginOrUuid) ? null : CarAccounts.FirstOrDefault(a => a.Uuid == loginOrUuid
                || string.Equals(a.Email, loginOrUuid.Trim(), StringComparison.OrdinalIgnoreCase) || string.Equals(a.Username, loginOrUuid.Trim(), StringComparison.OrdinalIgnoreCase));

        public bool CheckCarPassword(CarAccount a, string password) => a != null && password != null && a.Hash == HashOf(a.Salt, password);

        /// <summary>The car with this plate, registered on first use with what the user's profile says of the vehicle.</summary>
        public LinkedCar CarByPlate(string plate, User owner)
        {
            plate = Regex.Replace(plate ?? "", @"[\s.-]", "").ToUpperInvariant();
            if (plate == "") return null;
            var car = LinkedCars.FirstOrDefault(c => c.Plate == plate);
            if (car != null) return car;
            var v = (owner?.Profile["Vehicles"] as JsonArray)?.FirstOrDefault(x => Regex.Replace(Http.Str(x, "licencePlate") ?? "", @"[\s.-]", "").ToUpperInvariant() == plate);
            car = new LinkedCar { Uuid = Guid.NewGuid().ToString(), Plate = plate, Vin = Http.Str(v, "vin"), Make = Http.Str(Http.Get(v, "brand"), "description"),
                Model = Http.Str(Http.Get(v, "model"), "description"), Color = Http.Str(v, "color") };
            LinkedCars.Add(car);
            return car;
        }

        /// <summary>A dongle IMEI: 15 digits whose last one is the Luhn check digit.</summary>
        public static bool IsImei(string imei)
        {
            if (imei == null || !Regex.IsMatch(imei, @"^\d{15}$")) return false;
            int sum = 0;
            for (int i = 0; i < 15; i++)
            {
                int d = (imei[14 - i] - '0') * (i % 2 == 1 ? 2 : 1);
                sum += d > 9 ? d - 9 : d;
            }
            return sum % 10 == 0;
        }

        public void LinkDongle(LinkedCar car, string userUuid, string imei, bool tester)
        {
            car.UserUuid = userUuid;
            car.Imei = imei;
            if (tester && !DongleFrames.Any(f => f.Imei == imei)) SeedFrames(imei, DateTimeOffset.UtcNow.ToUnixTimeSeconds());
        }

        /// <summary>
        /// Frames a dongle sent: each {type ("gpsdata.GpsData", "tripdata.IgnitionOn", "vehicledata.VehicleDataFlow",
        /// "drivingbehavior.SharpTurn"...), time (Unix seconds, default now), lat, lng, speed (km/h), and the frame's
        /// own values}. Ignition, GPS and driving-behaviour frames need lat and lng. Returns what is wrong, or null.
        /// </summary>
        public string PostFrames(string imei, JsonArray frames)
        {
            if (!IsImei(imei)) return "Invalid IMEI " + imei;
            foreach (var f in frames)
            {
                var type = Http.Str(f, "type") ?? "";
                if (!Regex.IsMatch(type, @"^[a-z]+\.[A-Za-z]+$") || type.EndsWith("TripSummaryData")) return "Unknown frame type " + type;
                if (Regex.IsMatch(type, "^(tripdata|gpsdata|drivingbehavior)") && (Http.Get(f, "lat") == null || Http.Get(f, "lng") == null))
                    return type + " needs lat and lng";
            }
            foreach (var f in frames)
            {
                var time = Http.Get(f, "time") == null ? DateTimeOffset.UtcNow.ToUnixTimeSeconds() : (long)f["time"];
                var values = new JsonObject(f.AsObject().Where(p => !new[] { "type", "time", "lat", "lng", "speed" }.Contains(p.Key))
                    .Select(p => KeyValuePair.Create(p.Key, p.Value?.DeepClone())));
                var gps = Http.Get(f, "lat") == null ? null : GpsFix(new[] { (double)f["lat"], (double)f["lng"], Http.Get(f, "speed") == null ? 0 : (double)f["speed"] }, time);
                AddFrame(imei, Http.Str(f, "type"), time, gps, values);
            }
            return null;
        }

        /// <summary>Records of a type for an IMEI with after &lt;= time &lt; before (0: no bound), oldest first; trip summaries computed.</summary>
        public List<JsonObject> Telemetry(string imei, string type, long after, long before)
        {
            var all = type == Interpreter + "tripdata.TripSummaryData" ? TripSummaries(imei) : DongleFrames.Where(f => f.Imei == imei && f.Type == type).Select(f => f.Data);
            return all.Where(d => (long)d["frameTime"] >= after && (before == 0 || (long)d["frameTime"] < before)).OrderBy(d => (long)d["frameTime"]).ToList();
        }

        /// <summary>The last frame of one of the types for an IMEI, or null.</summary>
        public JsonObject LastFrame(string imei, params string[] types) =>
            DongleFrames.Where(f => f.Imei == imei && types.Contains(f.Type)).OrderBy(f => f.Time).LastOrDefault()?.Data;

        IEnumerable<JsonObject> TripSummaries(string imei)
        {
            var frames = DongleFrames.Where(f => f.Imei == imei).OrderBy(f => f.Time).ToList();
            foreach (var on in frames.Where(f => f.Type == Interpreter + "tripdata.IgnitionOn"))
            {
                var off = frames.FirstOrDefault(f => f.Type == Interpreter + "tripdata.IgnitionOff" && f.Time >= on.Time);
                if (off == null) continue;
                var during = frames.Where(f => f.Time >= on.Time && f.Time <= off.Time).ToList();
                var track = during.Where(f => f.Data["gpsPosition"] != null).Select(f => f.Data["gpsPosition"]).ToList();
                double metres = 0;
                for (int i = 1; i < track.Count; i++) metres += Metres(track[i - 1], track[i]);
                int Count(string t) => during.Count(f => f.Type == Interpreter + "drivingbehavior." + t);
                yield return new JsonObject
                {
                    ["deviceId"] = imei, ["frameType"] = "TripSummaryData", ["frameTime"] = off.Time, ["reportingTime"] = off.Time,
                    ["ignitionOnTime"] = on.Time, ["ignitionOnLocation"] = on.Data["gpsPosition"]?.DeepClone(),
                    ["ignitionOffTime"] = off.Time, ["ignitionOffLocation"] = off.Data["gpsPosition"]?.DeepClone(),
                    ["drivingDistance"] = (long)metres, ["maxSpeed"] = (long)track.Max(p => (double)p["gpsSpeed"]),
                    ["numberOfRapidAcceleration"] = Count("SuddenAcceleration"), ["numberOfRapidDeceleration"] = Count("SuddenDeceleration"),
                    ["numberOfRapidSharpTurn"] = Count("SharpTurn")
                };
            }
        }

        static double Metres(JsonNode a, JsonNode b)
        {
            double R(JsonNode p, string k) => (double)p["position"][k] * Math.PI / 180;
            double dLat = R(b, "y") - R(a, "y"), dLon = R(b, "x") - R(a, "x");
            double h = Math.Pow(Math.Sin(dLat / 2), 2) + Math.Cos(R(a, "y")) * Math.Cos(R(b, "y")) * Math.Pow(Math.Sin(dLon / 2), 2);
            return 2 * 6371000 * Math.Asin(Math.Sqrt(h));
        }

        /// <summary>What the dongle sent before it was linked: two trips ending 4 h 30 and 20 min before now.</summary>
        void SeedFrames(string imei, long now)
        {
            // Brussels -> Leuven, then Leuven -> Mechelen; speeds in km/h at each fix.
            double[][] trip1 = { new[] { 50.8467, 4.3525, 0 }, new[] { 50.8530, 4.4200, 60 }, new[] { 50.8610, 4.5100, 110 }, new[] { 50.8700, 4.6200, 120 }, new[] { 50.8796, 4.7009, 0 } };
            double[][] trip2 = { new[] { 50.8796, 4.7009, 0 }, new[] { 50.9300, 4.6300, 70 }, new[] { 50.9800, 4.5500, 115 }, new[] { 51.0259, 4.4776, 0 } };
            SeedTrip(imei, now - 5 * 3600, 1800, trip1, 1, "SuddenAcceleration", 2, "SharpTurn");
            SeedTrip(imei, now - 50 * 60, 1800, trip2, 2, "SuddenDeceleration", -1, null);
        }

        void SeedTrip(string imei, long start, long length, double[][] fixes, int at1, string event1, int at2, string event2)
        {
            long step = length / (fixes.Length - 1);
            AddFrame(imei, "tripdata.IgnitionOn", start, GpsFix(fixes[0], start), null);
            for (int i = 0; i < fixes.Length; i++)
            {
                long t = start + i * step;
                var gps = GpsFix(fixes[i], t);
                AddFrame(imei, "gpsdata.GpsData", t, gps, null);
                AddFrame(imei, "vehicledata.VehicleDataFlow", t, null, new JsonObject
                {
                    ["rpm"] = fixes[i][2] == 0 ? 800 : 1500 + (int)fixes[i][2] * 10, ["speed"] = Math.Round(fixes[i][2] / 3.6 * 10),
                    ["engineCoolantTemperature"] = 70 + 4 * i, ["throttlePosition"] = fixes[i][2] == 0 ? 0 : 20 + i, ["engineDuty"] = 30 + i,
                    ["intakeAirFlow"] = 10.5 + i, ["intakeAirTemperature"] = 22 + i, ["intakeAirPressure"] = 101, ["batteryVoltage"] = Math.Round(12.6 + 0.2 * i, 1),
                    ["fuelLevelInput"] = 70 - 2 * i, ["malfunctionIndicatorLamp"] = 0, ["historicalTotalMileage"] = 48210 + i * 10
                });
                if (i == at1 || i == at2)
                {
                    var name = i == at1 ? event1 : event2;
                    AddFrame(imei, "drivingbehavior." + name, t, gps, name == "SharpTurn" ? new JsonObject { ["turn"] = 0.42 }
                        : name == "SuddenAcceleration" ? new JsonObject { ["speedBeforeAcceleration"] = 40, ["speedAfterAcceleration"] = (int)fixes[i][2], ["accelerationValue"] = 0.45 }
                        : new JsonObject { ["speedBeforeDeceleration"] = (int)fixes[i][2], ["speedAfterDeceleration"] = 50, ["decelerationValue"] = -0.55 });
                }
            }
            AddFrame(imei, "tripdata.IgnitionOff", start + length, GpsFix(fixes[^1], start + length), null);
        }

        void AddFrame(string imei, string type, long time, JsonObject gps, JsonObject values)
        {
            var data = values ?? new JsonObject();
            data["deviceId"] = imei;
            data["frameType"] = type.Substring(type.IndexOf('.') + 1);
            data["frameTime"] = time;
            data["reportingTime"] = time;
            if (gps != null) data["gpsPosition"] = gps.DeepClone();
            DongleFrames.Add(new DongleFrame { Imei = imei, Type = Interpreter + type, Time = time, Data = data });
        }

        static JsonObject GpsFix(double[] fix, long time) => new JsonObject
        {
            ["positionTime"] = time, ["positionSource"] = "GPS", ["dataValidity"] = "VALID",
            ["eastWestLongitude"] = fix[1] >= 0 ? "E" : "W", ["southNorthLatitude"] = fix[0] >= 0 ? "N" : "S",
            ["numberOfSatellites"] = 9, ["height"] = 35,
            ["position"] = new JsonObject { ["x"] = fix[1], ["y"] = fix[0], ["type"] = "Point", ["coordinates"] = new JsonArray(fix[1], fix[0]) },
            ["gpsSpeed"] = fix[2], ["heading"] = 90, ["pdop"] = 1.4, ["hdop"] = 0.9, ["vdop"] = 1.1
        };

        static string PickChars(string chars, int n) => new string(Enumerable.Range(0, n).Select(_ => chars[RandomNumberGenerator.GetInt32(chars.Length)]).ToArray());
    }
}
