/*
 * Reads the push-notification history and marks one notification as read. Both use Bearer-token
 * GETs to the back end's PushNotifications routes on a per-call HttpClient.
 */
using MobileFabric.Communication.Classes;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using DorveNo.DataTransferObjects.DTO;


namespace DorveNo.ServiceAgents.Notifications
{
    public class NotificationsServiceAgent : BaseServiceAgent
    {
        private string _url =  "https://backend.example/api/PushNotifications";
        public NotificationsServiceAgent(HttpClient httpClient) : base(httpClient)
        {

        }

        public List<NotificationHistoryDTO> GetNotificationHistory(string token)
        {
           return Execute<List<NotificationHistoryDTO>>(() =>
            {
                using (var httpClient = new HttpClient())
                {
                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                    var url = _url + "/GetNotificationHistoryList";
                    return httpClient.GetAsync(url).Result;
                }
            });
        }

        public void UpdateNotificationReadStatus(string token, int notifId)
        {
            // Execute gets the same type argument as the history call, but its result is
            // discarded. The method therefore returns nothing that tells the caller whether the
            // update took effect.
            Execute<List<NotificationHistoryDTO>>(() =>
            {
                using (var httpClient = new HttpClient())
                {
                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                    // For example, notifId 15 gives
                    // .../PushNotifications/UpdateNotificationReadStatus/15.
                    var url = _url + "/UpdateNotificationReadStatus/" + notifId;
                    return httpClient.GetAsync(url).Result;
                }
            });
        }
    }
}
