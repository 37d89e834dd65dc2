/*
 * Loads white-label resources from the back end without any authorization header.
 * MustUpdateResources posts a label id, a last-update time and a version number and gets a bool
 * back. GetResources and GetResourcesFromSkin fetch settings by numeric label id or by skin
 * identifier. These three hand the response to the base class's Execute, while GetWizardAsync
 * downloads from a caller-given URL and passes the body string to ExecuteWithoutServiceResult.
 */
using MobileFabric.Communication.Classes;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using DorveNo.Common.Classes;
using DorveNo.Common.Classes.Wizard;
using DorveNo.DataTransferObjects.DTO;
using DorveNo.DataTransferObjects.DTO.Travel;

namespace DorveNo.ServiceAgents.WhiteLabel
{
    public class WhiteLabelServiceAgent : BaseServiceAgent
    {
        /// <summary>
        /// Base address; every path built from it starts with api/WhiteLabel/v2/.
        /// </summary>
        private string _urlBackEnd = "https://api-server.example/";

        public WhiteLabelServiceAgent(HttpClient httpClient) : base(httpClient)
        {
        }
        public bool MustUpdateResources(int whiteLabelIdentifier, DateTime lastUpdate, string versionNumber)
        {
            return Execute(() =>
            {
                using (HttpClient client = new HttpClient())
                {
                    var urlWhiteLabelByCode = _urlBackEnd + "api/WhiteLabel/v2/MustUpdateResources";
                    // lastUpdate is converted to UTC before serialization; ToUniversalTime treats
                    // a DateTime of Unspecified kind as local time.
                    var content = new StringContent(JsonConvert.SerializeObject(new { whiteLabelIdentifier = whiteLabelIdentifier, lastUpdate = lastUpdate.ToUniversalTime(), versionNumber = versionNumber}));
                    content.Headers.ContentType = new MediaTypeWithQualityHeaderValue("application/json");
                    var response = client.PostAsync(urlWhiteLabelByCode, content).Result;
                    var resultObj = response.Content.ReadAsStringAsync().Result;
                    return response;
                }
            });
        }
        public WhiteLabelSettings GetResources(int whiteLabelIdentifier, string versionNumber)
        {
            return Execute(() =>
            {
                using (HttpClient client = new HttpClient())
                {
                    string urlWhiteLabelByCode = null;
                    // Dots in the version become underscores for the path: id 3 and version 2.4.1
                    // give .../GetResources/3/2_4_1; a null version throws NullReferenceException
                    // here.
                    urlWhiteLabelByCode = _urlBackEnd + "api/WhiteLabel/v2/GetResources/" + whiteLabelIdentifier.ToString() + "/" +  versionNumber.Replace('.','_');
                    var response = client.GetAsync(urlWhiteLabelByCode).Result;
                    var resultObj = response.Content.ReadAsStringAsync().Result;
                    return response;
                }
            });
        }
        public WhiteLabelSettings GetResourcesFromSkin(string whiteLabelSkinIdentifier)
        {
            return Execute(() =>
            {
                using (HttpClient client = new HttpClient())
                {
                    var urlWhiteLabelByCode = _urlBackEnd + "api/WhiteLabel/v2/GetResourcesFromSkin";
                    // The skin identifier is posted in the body as {"whiteLabelSkinIdentifier":
                    // ...} rather than placed in the path.
                    var serializeObject = JsonConvert.SerializeObject(new { whiteLabelSkinIdentifier = whiteLabelSkinIdentifier });
                    var content = new StringContent(serializeObject);

                    content.Headers.ContentType = new MediaTypeWithQualityHeaderValue("application/json");
                    var response = client.PostAsync(urlWhiteLabelByCode, content).Result;
                    var resultObj = response.Content.ReadAsStringAsync().Result;
                    return response;
                }

            });
        }
        /// <summary>
        /// Runs synchronously despite its name, blocking on Result.
        /// </summary>
        public WizardRoot GetWizardAsync(string url)
        {
            return ExecuteWithoutServiceResult<WizardRoot>(() =>
            {
                using (HttpClient client = new HttpClient())
                {
                    // Appends the current local time as a query, so successive calls use different
                    // URLs; the time text follows the current culture.
                    url = url + "?time=" + DateTime.Now.ToString();
                    // The body string is returned whatever the response status.
                    var wizard = client.GetAsync(url).Result.Content.ReadAsStringAsync().Result;
                    return wizard;
                }

            });
        }
    }
}
