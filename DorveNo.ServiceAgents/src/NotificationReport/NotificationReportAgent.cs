/*
 * Fetches notification reports for the holder of the token through a Bearer-token GET to the back
 * end's NotificationReport/Get route. Execute turns the response into an observable collection.
 */
using MobileFabric.Communication.Classes;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Net.Http.Headers;
using DorveNo.Common.Classes;
using DorveNo.DataTransferObjects.DTO.Travel;

namespace DorveNo.ServiceAgents.NotificationReport
{
    public class NotificationReportAgent : BaseServiceAgent
    {
        private string _url = "https://backend.example/api/NotificationReport";

        public NotificationReportAgent(HttpClient httpClient) : base(httpClient)
        {
        }

        public ObservableCollection<NotificationReportDTO> GetNotificationReport(string token)
        {
            return Execute<ObservableCollection<NotificationReportDTO>>(() =>
            {
                using (var httpClient = new HttpClient())
                {
                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                    // _url has no trailing slash, so the route is appended with its own leading
                    // "/".
                    var url = _url + "/Get";
                    return httpClient.GetAsync(url).Result;
                }
            });
        }
    }
}
