/*
 * Wraps the back end's flight endpoints: an airline search, an airport lookup and a flight-status
 * query. Text inputs are percent-escaped into the URL path and sent by GET, while the status query
 * posts the transport as JSON. Authorization differs by method: GetAirport and GetStatus set a
 * Bearer token, and GetAirlines sends none. Each response goes to Execute, which yields the typed
 * DTO.
 */
using MobileFabric.Communication.Classes;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using DorveNo.DataTransferObjects.DTO.Travel;

namespace DorveNo.ServiceAgents.Flight
{
    public class FlightServiceAgent : BaseServiceAgent
    {
        private string _url =  "https://backend.example/api/flight/";
        public FlightServiceAgent(HttpClient httpClient) : base(httpClient)
        {

        }

        public SearchAirlinesDTO GetAirlines(string text)
        {
            return Execute<SearchAirlinesDTO>(() =>
            {
                using (var httpClient = new HttpClient())
                {
                    // EscapeDataString keeps characters such as / or spaces from splitting or
                    // breaking the path, so "New York" becomes "New%20York".
                    var uri = Uri.EscapeDataString(text);
                    var url = _url + "Search/" + uri;
                    return httpClient.GetAsync(url).Result;
                }
            });
        }

        public Airport GetAirport(string text, string token)
        {
            return Execute<Airport>(() =>
            {
                using (var httpClient = new HttpClient())
                {
                    var uri = Uri.EscapeDataString(text);
                    var url = _url + "GetAirport/" + uri;
                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                    return httpClient.GetAsync(url).Result;
                }
            });
        }

        public FlightStatusDTO GetStatus(TransportDTO transport, string token)
        {
            return Execute<FlightStatusDTO>(() =>
            {
                using (var httpClient = new HttpClient())
                {
                    // Ten minutes for the status call, shorter than the 35 minutes set in several
                    // other agents.
                    httpClient.Timeout = new System.TimeSpan(0, 10, 0);
                    var formContent = new StringContent(JsonConvert.SerializeObject(transport));
                    // Replaces the text/plain content type that StringContent sets by default, so
                    // the body is marked as JSON.
                    formContent.Headers.ContentType = new MediaTypeWithQualityHeaderValue("application/json");
                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                    var response = httpClient.PostAsync(_url + "Status", formContent).Result;
                        
                    string responseString = response.Content.ReadAsStringAsync().Result;
                    return response;
                }
            });
        }

    }
}
