/*
 * Talks to two services: vehicle reference data and coverage lookups go to the gateway at _url,
 * while token and vehicle storage calls go to the back end at _urlBackEnd. Gateway calls run
 * outside Execute and deserialize the body themselves with Newtonsoft. GetVINResult and
 * GetTouringCoverage turn some statuses into values rather than passing the body on. Back-end
 * calls pass the raw response to the base class's Execute, which yields the declared return type.
 * Each call opens and disposes its own HttpClient.
 */
using MobileFabric.Communication.Classes;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using DorveNo.DataTransferObjects.DTO;

namespace DorveNo.ServiceAgents.Vehicles
{
    public class VehiclesServiceAgent : BaseServiceAgent
    {
        /// <summary>
        /// Gateway base, used by GetBrands, GetVINResult, GetModels and GetTouringCoverage.
        /// </summary>
        private string _url = "https://vehicle-gateway.example/v2/";
        /// <summary>
        /// Back-end base; the paths built from it start with api/, unlike the other agents, whose
        /// base already includes that segment.
        /// </summary>
        private string _urlBackEnd = "https://api-server.example/";

        public VehiclesServiceAgent(HttpClient httpClient) : base(httpClient)
        {
        }
        /// <summary>
        /// Sends no authorization header; client_id is appended to the path, e.g. abc gives
        /// .../api/Account/GetTT/abc.
        /// </summary>
        public TokenResponse GetToken(string client_id, string client_secret)
        {
            return Execute(() =>
            {
                using (HttpClient client = new HttpClient())
                {
                    var url = _urlBackEnd + "api/Account/GetTT/" + client_id;
                    var response = client.GetAsync(url).Result;
                    return response;
                }  
            });
        }
        /// <summary>
        /// Reads the body whatever the status and deserializes it as a brand list; an empty body
        /// makes JsonConvert return null.
        /// </summary>
        public List<Brand> GetBrands(string token)
        {
            using (HttpClient client = new HttpClient())
            {
                var url = _url + "rest/taa/vehicle/brands";
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                var response = client.GetAsync(url).Result;
                string result = response.Content.ReadAsStringAsync().Result;
                return JsonConvert.DeserializeObject<List<Brand>>(result);
            }
        }
        public VINRequestResult GetVINResult(string token, string vINCode)
        {
            using (HttpClient client = new HttpClient())
            {
                var url = _url + "rest/taa/vehicle/febiac/" + vINCode;
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                var response = client.GetAsync(url).Result;
                VINRequestResult result = null;
                // These three statuses become an ExceptionNumber equal to the HTTP code (204, 500
                // or 401) without the body being read.
                if(response.StatusCode == HttpStatusCode.NoContent)
                {
                    result = new VINRequestResult { ExceptionNumber = 204 };
                }
                else if (response.StatusCode == HttpStatusCode.InternalServerError)
                {
                    result = new VINRequestResult { ExceptionNumber = 500 };
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    result = new VINRequestResult { ExceptionNumber = 401 };
                }
                else
                {
                    // Any other status, such as 200 or 404, is deserialized from the body; an
                    // empty body gives null, which is returned as is.
                    result = JsonConvert.DeserializeObject<VINRequestResult>(response.Content.ReadAsStringAsync().Result);
                    // A parsed result with no brand is given ExceptionNumber 204, so callers
                    // handle it the same way as a No Content reply.
                    if (result != null && result.brand == null)
                    {
                        result.ExceptionNumber = 204;
                    }
                }
               
                return result;
            }
        }
        /// <summary>
        /// Follows the same pattern as GetBrands, with brandId appended to the path as given.
        /// </summary>
        public List<Model> GetModels(string token, string brandId)
        {
            using (HttpClient client = new HttpClient())
            {
                var url = _url + "rest/taa/vehicle/models/" + brandId;
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                var response = client.GetAsync(url).Result;
                string result = response.Content.ReadAsStringAsync().Result;
                return JsonConvert.DeserializeObject<List<Model>>(result);
            }
        }
        public List<TouringVehicleEntitlement> GetTouringCoverage(string token, string vin, string licencePlate, string origin)
        {
            using (HttpClient client = new HttpClient())
            {
                // Values are concatenated as given: origin X, vin V and plate P give
                // ...vehicle?origin=X&vin=V&plate=P.
                var url = _url + "rest/taa/entitlement/product/vehicle" + "?origin=" + origin + "&vin=" + vin + "&plate=" + licencePlate;
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                var response = client.GetAsync(url).Result;
                // Any non-2xx status yields an empty list, so a failed lookup and a lookup with no
                // entitlements both reach the caller as an empty list.
                if (!response.IsSuccessStatusCode)
                {
                    return new List<TouringVehicleEntitlement>();
                }

                string result = response.Content.ReadAsStringAsync().Result;
                return JsonConvert.DeserializeObject<List<TouringVehicleEntitlement>>(result);
            }
        }
        /// <summary>
        /// The back-end write calls post the whole vehicle as JSON and return Execute's result;
        /// AddVehicle differs only in path and return type, while DeleteVehicle sends just
        /// {"id":n}.
        /// </summary>
        public string EditVehicle(VehicleToStore vehicle, string token)
        {
            return Execute(() =>
            {
                using (HttpClient client = new HttpClient())
                {
                    var content = new StringContent(JsonConvert.SerializeObject(vehicle));
                    content.Headers.ContentType = new MediaTypeWithQualityHeaderValue("application/json");
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                    return client.PostAsync(_urlBackEnd + "api/Vehicles/EditVehicle", content).Result;
                }
            });
        }
        public int AddVehicle(VehicleToStore vehicle, string token)
        {
            return Execute(() =>
            {
                using (HttpClient client = new HttpClient())
                {
                    var content = new StringContent(JsonConvert.SerializeObject(vehicle));
                    content.Headers.ContentType = new MediaTypeWithQualityHeaderValue("application/json");
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                    var response = client.PostAsync(_urlBackEnd + "api/Vehicles/AddVehicle", content).Result;
                    var resultObj = response.Content.ReadAsStringAsync().Result;
                    return response;
                }
            });
        }

        public string DeleteVehicle(int id, string token)
        {
            return Execute(() =>
            {
                using (HttpClient client = new HttpClient())
                {
                    var content = new StringContent(JsonConvert.SerializeObject(new { id = id }));
                    content.Headers.ContentType = new MediaTypeWithQualityHeaderValue("application/json");
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                    return client.PostAsync(_urlBackEnd + "api/Vehicles/DeleteVehicle", content).Result;
                }
            });
        }
    }
}
