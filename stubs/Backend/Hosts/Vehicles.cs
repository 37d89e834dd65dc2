// Stands in for https://vehicle-gateway.example/v2/ (brands, models, the VIN register and the vehicle entitlements,
// for a touring token issued by GetTT) and for the Vehicles part of https://api-server.example/ (the signed-in user's
// vehicles, stored in the profile).
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace DorveNo.Backend.Hosts
{
    public static class Vehicles
    {
        public static void Map(WebApplication app, State st)
        {
            var gw = app.MapGroup("/v2/rest/taa").RequireHost("vehicle-gateway.example");

            gw.Get(st, "vehicle/brands", c => Touring(st, c) ?? Json(st.VehicleSeed["brands"].DeepClone()));

            gw.Get(st, "vehicle/models/{brandId}", c => Touring(st, c) ?? Json(st.Models((string)c.Request.RouteValues["brandId"])));

            // The VIN register: a VIN it cannot read makes it fail (500), an unknown one has no content (204).
            gw.Get(st, "vehicle/febiac/{vin}", c =>
            {
                var vin = ((string)c.Request.RouteValues["vin"]).Trim().ToUpperInvariant();
                if (Touring(st, c) is IResult denied) return denied;
                if (!Regex.IsMatch(vin, "^[A-HJ-NPR-Z0-9]{17}$")) return Results.StatusCode(500);
                var known = st.VehicleSeed["vins"][vin];
                if (known == null) return Results.NoContent();
                var brand = (string)known["brand"];
                return Json(new JsonObject { ["brand"] = st.Brand(brand), ["model"] = st.Models(brand).FirstOrDefault(m => (string)m["id"] == (string)known["model"])?.DeepClone() });
            });

            gw.Get(st, "entitlement/product/vehicle", c =>
            {
                var q = c.Request.Query;
                return Touring(st, c) ?? Json(new JsonArray(st.Entitlements(q["vin"], q["plate"], q["origin"]).ToArray<JsonNode>()));
            });

            var api = app.MapGroup("/api/Vehicles").RequireHost("api-server.example");

            api.PostUser(st, "AddVehicle", (b, u) =>
            {
                if (b is not JsonObject v) return Http.Fail("No vehicle", "BadRequest");
                var stored = v.DeepClone().AsObject();
                stored["Id"] = st.NewVehicleId();
                st.VehiclesOf(u).Add(stored);
                return Http.Ok((int)stored["Id"]);
            });

            api.PostUser(st, "EditVehicle", (b, u) =>
            {
                var list = st.VehiclesOf(u);
                var old = list.FirstOrDefault(x => Http.Int(x, "Id") == Http.Int(b, "Id"));
                if (old == null || b is not JsonObject v) return Http.Fail("Vehicle unknown", "VehicleUnknown");
                list[list.IndexOf(old)] = v.DeepClone();
                return Http.Ok("OK");
            });

            api.PostUser(st, "DeleteVehicle", (b, u) =>
            {
                var list = st.VehiclesOf(u);
                var old = list.FirstOrDefault(x => Http.Int(x, "Id") == Http.Int(b, "id"));
                if (old == null) return Http.Fail("Vehicle unknown", "VehicleUnknown");
                list.Remove(old);
                return Http.Ok("OK");
            });
        }

        /// <summary>Null for a request with a token issued here; otherwise the gateway's 401.</summary>
        static IResult Touring(State st, HttpContext c) => st.Bearer(c).Token == null ? Http.Unauthorized() : null;

        static IResult Json(JsonNode n) => Results.Content(n.ToJsonString(), "application/json");
    }
}
