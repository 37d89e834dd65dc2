// Stands in for the phone's geocoder, behind Xamarin.Forms.Maps' Geocoder and TK.CustomMap's native place search: as
// Android's geocoder does, it asks Google's geocoding service (https://maps.googleapis.com, reached like any other host).
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using TK.CustomMap.Api;
using Xamarin.Forms.Maps;

namespace DorveNo.Phone.Services
{
    public sealed class Geocoding : INativePlacesApi
    {
        sealed class Place : IPlaceResult
        {
            public string Description { get; set; }
        }

        /// <summary>
        /// On a phone, Xamarin.FormsMaps.Init sets these two Geocoder functions. Here this Init
        /// does it, so it has to run before the app geocodes.
        /// </summary>
        internal static void Init()
        {
            Geocoder.GetAddressesForPositionFuncAsync = async p => (await Ask("latlng=" + p.Latitude.ToString(CultureInfo.InvariantCulture) + "," + p.Longitude.ToString(CultureInfo.InvariantCulture)))
                .Select(r => (string)r["formatted_address"]).ToList();
            Geocoder.GetPositionsForAddressAsyncFunc = async a => (await Ask("address=" + WebUtility.UrlEncode(a)))
                .Select(r => new Position((double)r["geometry"]["location"]["lat"], (double)r["geometry"]["location"]["lng"])).ToList();
            TKNativePlacesApi.Instance = new Geocoding();
        }

        public async Task<IEnumerable<IPlaceResult>> GetPredictions(string query, MapSpan bounds) =>
            string.IsNullOrWhiteSpace(query) ? Enumerable.Empty<IPlaceResult>()
            : (await Ask("address=" + WebUtility.UrlEncode(query))).Select(r => new Place { Description = (string)r["formatted_address"] }).ToList();

        static async Task<JsonArray> Ask(string query)
        {
            using (var client = new HttpClient())
            {
                var reply = JsonNode.Parse(await client.GetStringAsync("https://maps.googleapis.com/maps/api/geocode/json?key=phone&" + query));
                return reply["results"] as JsonArray ?? new JsonArray();
            }
        }
    }
}
