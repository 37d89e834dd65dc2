/*
 * Wraps the trip endpoints of the back-end API, and the transport and accommodation entries
 * reached through them, as blocking calls. Every method builds a fresh HttpClient, attaches the
 * caller's token as a bearer header and sends a GET or a JSON POST under _url. It then returns
 * whatever the base class's Execute yields for the response, typed by the method's declared
 * return. Reads put the id in the URL path, while the delete calls post a small JSON object
 * holding only the id. Calls share no state besides the base URL.
 */
using MobileFabric.Communication.Classes;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Net.Http.Headers;
using DorveNo.DataTransferObjects.DTO.Travel;

namespace DorveNo.ServiceAgents.Trips
{
    public class TripsServiceAgent : BaseServiceAgent
    {
        /// <summary>
        /// Base address; the relative paths below are appended with no separator, so it must end in
        /// a slash.
        /// </summary>
        private string _url = "https://api-server.example/api/";

        /// <summary>
        /// The injected client goes to the base class; the request methods here build their own
        /// client for each call instead.
        /// </summary>
        public TripsServiceAgent(HttpClient httpClient) : base(httpClient)
        {
        }
        public ObservableCollection<Trip> GetTrips(string token)
        {
            return Execute(() =>
            {
                // The client is disposed on leaving the using block, so it lives for one request
                // only.
                using (HttpClient client = new HttpClient())
                {
                    // Sets a 35-minute timeout; the transport and accommodation methods set none
                    // and keep the HttpClient default of 100 seconds.
                    client.Timeout = new TimeSpan(0, 35, 0);
                    var url = _url + "Trips/GetTrips";
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                    var response = client.GetAsync(url).Result;
                    return response;
                }
            });
        }
        public ObservableCollection<Trip> GetTrip(string token, int tripId)
        {
            return Execute(() =>
            {
                using (HttpClient client = new HttpClient())
                {
                    client.Timeout = new TimeSpan(0, 35, 0);
                    // The id goes into the path, e.g. tripId 7 gives .../Trips/GetTrip/7, yet the
                    // declared result is a trip collection.
                    var url = _url + "Trips/GetTrip/" + tripId;
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                    var response = client.GetAsync(url).Result;
                    var resultObj = response.Content.ReadAsStringAsync().Result;
                    return response;
                }
            });
        }


        /// <summary>
        /// The int returned is whatever Execute derives from the POST response.
        /// </summary>
        public int AddTrip(Trip trip, string token)
        {
            return Execute(() =>
            {
                using (HttpClient client = new HttpClient())
                {
                    client.Timeout = new TimeSpan(0, 35, 0);
                    // The whole trip is serialized with Newtonsoft defaults as the JSON body;
                    // EditTrip sends the same shape to a different path.
                    var content = new StringContent(JsonConvert.SerializeObject(trip));
                    content.Headers.ContentType = new MediaTypeWithQualityHeaderValue("application/json");
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                    var response = client.PostAsync(_url + "Trips/AddTrip", content).Result;
                    var resultObj = response.Content.ReadAsStringAsync().Result;
                    return response;
                }
            });
        }
        /// <summary>
        /// Same request shape as AddTrip, but posted to Trips/EditTrip and typed as a trip
        /// collection by Execute.
        /// </summary>
        public ObservableCollection<Trip> EditTrip(Trip trip, string token)
        {
            return Execute(() =>
            {
                using (HttpClient client = new HttpClient())
                {
                    client.Timeout = new TimeSpan(0, 35, 0);
                    var content = new StringContent(JsonConvert.SerializeObject(trip));
                    content.Headers.ContentType = new MediaTypeWithQualityHeaderValue("application/json");
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                    var response = client.PostAsync(_url + "Trips/EditTrip", content).Result;
                    var resultObj = response.Content.ReadAsStringAsync().Result;
                    return response;
                }
            });
        }

        /// <summary>
        /// Unlike DeleteDocument, which uses GET, deletion here is a POST carrying the id in the
        /// body.
        /// </summary>
        public bool DeleteTrip(int id, string token)
        {
            return Execute(() =>
            {
                using (HttpClient client = new HttpClient())
                {
                    client.Timeout = new TimeSpan(0, 35, 0);
                    // Only the id travels, wrapped in an anonymous object: id 5 gives the body
                    // {"id":5}.
                    var content = new StringContent(JsonConvert.SerializeObject(new { id = id }));
                    content.Headers.ContentType = new MediaTypeWithQualityHeaderValue("application/json");
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                    var response = client.PostAsync(_url +  "Trips/DeleteTrip", content).Result;
                    var resultObj = response.Content.ReadAsStringAsync().Result;
                    return response;
                }
            });
        }

        /// <summary>
        /// Posts the whole transport DTO as JSON; unlike the trip calls, it sets no timeout.
        /// </summary>
        public ObservableCollection<TransportDTO> AddOrEditTransport(TransportDTO transport, string token)
        {
            return Execute(() =>
            {
                using (HttpClient client = new HttpClient())
                {
                    var content = new StringContent(JsonConvert.SerializeObject(transport));
                    content.Headers.ContentType = new MediaTypeWithQualityHeaderValue("application/json");
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                    var response = client.PostAsync(_url + "Trips/AddOrEditTransport", content).Result;
                    var resultObj = response.Content.ReadAsStringAsync().Result;
                    return response;
                }
            });
        }

        public string DeleteTransport(int id, string token)
        {
            return Execute(() =>
            {
                using (HttpClient client = new HttpClient())
                {
                    // Uses the same id-only body as DeleteTrip; the response goes straight to
                    // Execute without its body being read here first.
                    var content = new StringContent(JsonConvert.SerializeObject(new { id = id }));
                    content.Headers.ContentType = new MediaTypeWithQualityHeaderValue("application/json");
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                    return client.PostAsync(_url + "Trips/DeleteTransport", content).Result;
                }
            });
        }

        /// <summary>
        /// Mirrors AddOrEditTransport for accommodation DTOs, posting to
        /// Trips/AddOrEditAccomodation with the default timeout.
        /// </summary>
        public ObservableCollection<AccomodationDTO> AddOrEditAccomodation(AccomodationDTO accomodation, string token)
        {
            return Execute(() =>
            {
                using (HttpClient client = new HttpClient())
                {
                    var content = new StringContent(JsonConvert.SerializeObject(accomodation));
                    content.Headers.ContentType = new MediaTypeWithQualityHeaderValue("application/json");
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                    var response = client.PostAsync(_url + "Trips/AddOrEditAccomodation", content).Result;
                    var resultObj = response.Content.ReadAsStringAsync().Result;
                    return response;
                }
            });
        }

        /// <summary>
        /// Mirrors DeleteTransport: it posts {"id":n} to Trips/DeleteAccomodation and returns
        /// Execute's string result.
        /// </summary>
        public string DeleteAccomodation(int id, string token)
        {
            return Execute(() =>
            {
                using (HttpClient client = new HttpClient())
                {
                    var content = new StringContent(JsonConvert.SerializeObject(new { id = id }));
                    content.Headers.ContentType = new MediaTypeWithQualityHeaderValue("application/json");
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                    return client.PostAsync(_url + "Trips/DeleteAccomodation", content).Result;
                }
            });
        }
    }
}
