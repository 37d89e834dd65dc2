/*
 * Reads the dealers for an app and skin, and records a favourite dealer, through the back end's
 * Dealer API. Both calls send the caller's token as a Bearer header on a per-call HttpClient and
 * pass the GET response to Execute.
 */
using MobileFabric.Communication.Classes;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using DorveNo.DataTransferObjects.DTO;

namespace DorveNo.ServiceAgents.Dealership
{
    public class DealershipServiceAgent : BaseServiceAgent
    {
        private string _url = "https://backend.example/api/Dealer/";

        public DealershipServiceAgent(HttpClient httpClient) : base(httpClient)
        {
        }

        public List<Dealer> GetDealers(string token, int appId, int skinId)
        {
            return Execute<List<Dealer>>(() =>
            {
                using (var httpClient = new HttpClient())
                {
                    httpClient.Timeout = new System.TimeSpan(0, 35, 0);
                    // For example, appId 3 and skinId 7 give .../GetDealers/3/7.
                    var url = _url + "GetDealers/"+ appId + "/" + skinId;
                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                    return httpClient.GetAsync(url).Result;
                }
            });
        }

        public bool SetFavoriteDealer(string token, int dealerId)
        {
            return Execute<bool>(() =>
            {
                using (var httpClient = new HttpClient())
                {
                    httpClient.Timeout = new System.TimeSpan(0, 35, 0);
                    // The favourite is set through a GET in which the dealer id is the only path
                    // segment. Execute<bool> turns the response into the returned flag.
                    var url = _url + "SetFavoriteDealer/" + dealerId;
                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                    return httpClient.GetAsync(url).Result;
                }
            });
        }
    }
}
