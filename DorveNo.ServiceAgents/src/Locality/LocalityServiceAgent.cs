/*
 * Searches localities by posting a SearchLocality as JSON, without a token, to the back end's
 * locality/Search endpoint. Execute turns the response into a SearchDestinationDTO.
 */
using MobileFabric.Communication.Classes;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using DorveNo.DataTransferObjects.DTO.Travel;

namespace DorveNo.ServiceAgents.Locality
{
    public class LocalityServiceAgent : BaseServiceAgent
    {
        /// <summary>
        /// This is already the full endpoint, and GetLocality posts to it with no suffix.
        /// </summary>
        private string _url = "https://backend.example/api/locality/Search";
        public LocalityServiceAgent(HttpClient httpClient) : base(httpClient)
        {

        }

        public SearchDestinationDTO GetLocality(SearchLocality searchLocality)
        {
            return Execute<SearchDestinationDTO>(() =>
            {
                using (var httpClient = new HttpClient())
                {
                    // This is 35 minutes (hours, minutes, seconds).
                    httpClient.Timeout = new TimeSpan(0, 35, 0);
                    var formContent = new StringContent(JsonConvert.SerializeObject(searchLocality));
                    formContent.Headers.ContentType = new MediaTypeWithQualityHeaderValue("application/json");
                    return httpClient.PostAsync(_url, formContent).Result;
                }
            });
        }
    }
}
