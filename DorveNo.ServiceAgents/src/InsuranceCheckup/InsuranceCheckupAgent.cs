/*
 * Requests an insurance proposition by posting the InsuranceInfo as JSON, without a token, to a
 * URL that ends in the language id. Execute<InsuranceReturn> builds the result from the response.
 */
using MobileFabric.Communication.Classes;
using Newtonsoft.Json;
using System.Net.Http;
using System.Net.Http.Headers;
using DorveNo.DataTransferObjects.DTO.Travel;

namespace DorveNo.ServiceAgents.InsuranceCheckup
{
    public class InsuranceCheckupAgent : BaseServiceAgent
    {
        private string _url = "https://backend.example/";
        public InsuranceCheckupAgent(HttpClient httpClient) : base(httpClient)
        {

        }

        public InsuranceReturn GetInsuranceCheckUp(InsuranceInfo info, int idLanguage)
        {
            return Execute<InsuranceReturn>(() =>
            {
                using (var httpClient = new HttpClient())
                {
                    // For example, idLanguage 2 gives .../GetInsuranceProposition/2. The id is not
                    // range-checked here.
                    var uri = _url + "api/Insurance/GetInsuranceProposition/" + idLanguage;
                                 var formContent = new StringContent(JsonConvert.SerializeObject(info));
                    formContent.Headers.ContentType = new MediaTypeWithQualityHeaderValue("application/json");
                    return httpClient.PostAsync(uri, formContent).Result;
                }
            });
        }
    }
}
