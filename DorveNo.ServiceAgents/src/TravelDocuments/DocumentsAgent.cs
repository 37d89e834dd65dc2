/*
 * Wraps the document endpoints of the back-end API as blocking calls. Each method opens a new
 * HttpClient, sets a bearer header from the caller's token and sends its request under _url. It
 * then hands the HttpResponseMessage to the base class's Execute, whose generic result becomes the
 * method's declared return type. Calls share no state besides the base URL, so they can be made in
 * any order.
 */
using MobileFabric.Communication.Classes;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Net.Http.Headers;
using DorveNo.DataTransferObjects.DTO.Travel;

namespace DorveNo.ServiceAgents.TravelDocuments
{
    public class DocumentsAgent : BaseServiceAgent
    {
        /// <summary>
        /// Base address for every request here; paths are appended with no separator, so the
        /// trailing slash must stay.
        /// </summary>
        private string _url = "https://api-server.example/api/";
        public DocumentsAgent(HttpClient httpClient) : base(httpClient)
        {
        }
        public ObservableCollection<DocumentDTO> GetDocuments(string token)
        {
            return Execute(() =>
            {
                using (HttpClient client = new HttpClient())
                {
                    // This is 35 minutes, far above the HttpClient default of 100 seconds;
                    // AddOrEditDocument sets no timeout and keeps that default.
                    client.Timeout = new TimeSpan(0, 35, 0);
                    var url = _url + "Documents/GetDocuments";
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                    var response = client.GetAsync(url).Result;
                    return response;
                }
            });
        }
        public bool DeleteDocument(string token, int documentId)
        {
            return Execute(() =>
            {
                using (HttpClient client = new HttpClient())
                {
                    client.Timeout = new TimeSpan(0, 35, 0);
                    // Deletion is a GET with the id in the path, e.g. id 42 gives
                    // .../Documents/DeleteDocument/42.
                    var url = _url + "Documents/DeleteDocument/" + documentId;
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                    var response = client.GetAsync(url).Result;
                    var resultObj = response.Content.ReadAsStringAsync().Result;
                    return response;
                }
            });
        }
        public DocumentDTO AddOrEditDocument(DocumentDTO document, string token)
        {
            return Execute(() =>
            {
                using (HttpClient client = new HttpClient())
                {
                    // The whole DTO is serialized with Newtonsoft defaults and sent as the JSON
                    // body.
                    var content = new StringContent(JsonConvert.SerializeObject(document));
                    content.Headers.ContentType = new MediaTypeWithQualityHeaderValue("application/json");
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                    var response = client.PostAsync(_url + "Documents/AddOrEditDocument", content).Result;
                    var resultObj = response.Content.ReadAsStringAsync().Result;
                    return response;
                }
            });
        }
    }
}
