/*
 * Fetches weather for a trip by posting the whole trip as JSON, with the caller's bearer token, to
 * the back end and blocking until the reply arrives. The HttpResponseMessage goes to the base
 * class's Execute, which yields the Weather value.
 */
using MobileFabric.Communication.Classes;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using DorveNo.DataTransferObjects.DTO.Travel;

namespace DorveNo.ServiceAgents.Weather
{
    public class WheatherServiceAgent : BaseServiceAgent
    {
        private string _url = "https://api-server.example/api/";

        public WheatherServiceAgent(HttpClient httpClient) : base(httpClient)
        {
        }
        /// <summary>
        /// The return type is written in full because the short name Weather would resolve to this
        /// agent's namespace.
        /// </summary>
        public DataTransferObjects.DTO.Travel.Weather GetWeatherByTrip(Trip trip, string token)
        {
            return Execute(() =>
            {
                using (HttpClient client = new HttpClient())
                {
                    // Sets a ten-minute timeout, shorter than the 35 minutes the trip and document
                    // calls allow.
                    client.Timeout = new TimeSpan(0, 10, 0);
                    var content = new StringContent(JsonConvert.SerializeObject(trip));
                    content.Headers.ContentType = new MediaTypeWithQualityHeaderValue("application/json");
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                    var response = client.PostAsync(_url + "Weather/GetWeatherByTrip", content).Result;
                    var resultObj = response.Content.ReadAsStringAsync().Result;
                    return response;
                }
            });
        }
    }
}
