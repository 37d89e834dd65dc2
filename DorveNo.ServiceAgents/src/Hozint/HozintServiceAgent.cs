/*
 * Retrieves reports from the back end's hozint API: a filtered list, a list for one locality, and
 * a single report by id. The two list calls carry a Bearer token, while the lookup by id carries
 * none. Each method builds its own HttpClient, issues a blocking GET and returns the response for
 * Execute to convert.
 */
using MobileFabric.Communication.Classes;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Net.Http.Headers;
using DorveNo.DataTransferObjects.DTO.Travel.Hozint;

namespace DorveNo.ServiceAgents.Hozint
{
    public class HozintServiceAgent : BaseServiceAgent
    {
        private string _url = "https://backend.example/api/hozint/";

        public HozintServiceAgent(HttpClient httpClient) : base(httpClient)
        {
        }

        public ObservableCollection<Report> GetReports(string token, bool isHozintReport, int lang)
        {
            return Execute<ObservableCollection<Report>>(() =>
            {
                using (var httpClient = new HttpClient())
                {
                    httpClient.Timeout = new System.TimeSpan(0, 35, 0);
                    // The bool is concatenated in its ToString form, so the path reads, for
                    // example, reports/True/1 or reports/False/0.
                    var url = _url + "reports/"+ isHozintReport+"/"+lang;
                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                    return httpClient.GetAsync(url).Result;
                }
            });
        }

        public ObservableCollection<Report> GetReportsByLocality(string token, string locality)
        {
            return Execute<ObservableCollection<Report>>(() =>
            {
                using (var httpClient = new HttpClient())
                {
                    // locality goes into the path as given and no timeout is set, producing
                    // reports/locality/{locality}.
                    var url = _url + "reports/" + "locality/" + locality;
                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                    return httpClient.GetAsync(url).Result;
                }
            });
        }

        public Report GetReportsById(string id)
        {
            return Execute<Report>(() =>
            {
                using (var httpClient = new HttpClient())
                {
                    var url = _url + "ReportById/" + id;
                    // The body is read into a string before the response is returned, and Execute
                    // still receives the whole response.
                    var response = httpClient.GetAsync(url).Result;
                    string responseString = response.Content.ReadAsStringAsync().Result;
                    return response;
                }
            });
        }
    }
}
