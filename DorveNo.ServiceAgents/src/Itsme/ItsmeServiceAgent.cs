/*
 * Runs the two back-end steps of an itsme sign-in: fetching the authentication URL for a redirect
 * target, and exchanging an authorization code for a verification result. Unlike the other agents,
 * it uses async calls and deserializes the JSON body itself with Json.NET instead of going through
 * Execute.
 */
using MobileFabric.Communication.Classes;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using DorveNo.DataTransferObjects.DTO.Itsme;

namespace DorveNo.ServiceAgents.Itsme
{
    public class ItsmeServiceAgent : BaseServiceAgent
    {
		private string _urlBackEnd = "https://backend.example/";

        public ItsmeServiceAgent(HttpClient httpClient) : base(httpClient) { }    

        public async Task<ItsmeAuthentificationResponse> GetAuthentificationURL(string urlRedirect)
        {
            using (var client = new HttpClient())
            {
                // urlRedirect is escaped so that characters such as & or ? in it stay part of
                // its value.
                string url = _urlBackEnd + "api/Itsme/Authentification?urlRedirect=" + Uri.EscapeDataString(urlRedirect ?? string.Empty);
                HttpResponseMessage response = await client.GetAsync(url);
                // The status code is not checked, so the body is deserialized whatever it holds.
                // An empty body makes DeserializeObject return null.
                string json = await response.Content.ReadAsStringAsync();
                return JsonConvert.DeserializeObject<ItsmeAuthentificationResponse>(json);
            }
        }

        public async Task<ItsmeVerificationResponse> ExchangeAuthorizationCode(ItsmeAuthorizationDTO authorization)
        {
            using (HttpClient client = new HttpClient())
            {
                string url = _urlBackEnd + "api/Itsme/Exchange";
                // This StringContent overload sets UTF-8 and application/json in a single step.
                var content = new StringContent(JsonConvert.SerializeObject(authorization), Encoding.UTF8, "application/json");
                HttpResponseMessage response = await client.PostAsync(url, content);
                string json = await response.Content.ReadAsStringAsync();
                return JsonConvert.DeserializeObject<ItsmeVerificationResponse>(json);
            }

        }
    }
}
