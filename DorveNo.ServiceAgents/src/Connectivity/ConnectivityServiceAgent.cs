/*
 * Checks whether the back end is reachable with a GET that has a five-second limit, and
 * Execute<bool> turns the response into the result.
 */
using MobileFabric.Communication.Classes;
using System;
using System.Net.Http;
using System.Net.Http.Headers;

namespace DorveNo.ServiceAgents.Connectivity
{
    public class ConnectivityServiceAgent : BaseServiceAgent
    {
		private string _urlBackEnd = "https://backend.example/";

        public ConnectivityServiceAgent(HttpClient httpClient) : base(httpClient){

        }

        public bool IsRemoteReachable()
        {
            return Execute<bool>(() =>
            {
                // A new client is created for each call, so the five-second timeout applies only
                // to this probe and not to the HttpClient passed to the base constructor.
                using (var httpClient = new HttpClient())
                {
                    httpClient.Timeout = TimeSpan.FromSeconds(5);
					var url = _urlBackEnd + "api/Connectivity/IsRemoteReachable";
                    var response = httpClient.GetAsync(url).Result;

                    string responseString = response.Content.ReadAsStringAsync().Result;
                    return response;
                }
            });
        }

    }
}
