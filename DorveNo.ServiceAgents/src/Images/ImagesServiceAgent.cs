/*
 * Uploads an image by posting the ImageDTO as JSON, with a Bearer token, to the back end's
 * Images/Upload endpoint. Execute<string> turns the response into the returned string.
 */
using MobileFabric.Communication.Classes;
using Newtonsoft.Json;
using System.Net.Http;
using System.Net.Http.Headers;
using DorveNo.DataTransferObjects.DTO.Travel;

namespace DorveNo.ServiceAgents.Images
{
    public class ImagesServiceAgent : BaseServiceAgent
    {
        private string _url = "https://backend.example/api/Images/";
        public ImagesServiceAgent(HttpClient httpClient) : base(httpClient) { }

        public string Upload(ImageDTO image, string token)
        {
            return Execute<string>(() =>
            {
                using (var httpClient = new HttpClient())
                {
                    // Json.NET serializes the whole image object into the request body, so any
                    // image data it holds travels inside the JSON text.
                    var formContent = new StringContent(JsonConvert.SerializeObject(image));
                    formContent.Headers.ContentType = new MediaTypeWithQualityHeaderValue("application/json");
                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                    var response = httpClient.PostAsync(_url + "Upload", formContent).Result;
                    string responseString = response.Content.ReadAsStringAsync().Result;
                    return response;
                }
            });
        }
    }

}
