/*
 * Reads a user's notification history and marks a single notification as read. Each call uses a
 * fresh NotificationsServiceAgent built on a thread-pool task around a container-resolved
 * HttpClient.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Practices.Unity;
using MobileFabric.Infrastructure.Classes;
using DorveNo.DataTransferObjects.DTO;
using DorveNo.ServiceAgents.Notifications;

namespace DorveNo.Operations.Notifications
{
    public class NotificationsOperations
    {
        public static Task<List<NotificationHistoryDTO>> GetNotificationHistory(string token)
        {
            return Task.Run(() =>
            {
                using (NotificationsServiceAgent agent = new NotificationsServiceAgent(MobileFabricApplication.Container.Resolve<HttpClient>()))
                {
                    return agent.GetNotificationHistory(token);
                }
            });
        }

        public static void UpdateNotificationReadStatus(string token, int notifId)
        {
            // The started task is neither returned nor awaited, so the method returns at once.
            // Callers cannot wait for the update to finish or observe any exception it throws.
            Task.Run(() =>
            {
                using (NotificationsServiceAgent agent = new NotificationsServiceAgent(MobileFabricApplication.Container.Resolve<HttpClient>()))
                {
                     agent.UpdateNotificationReadStatus(token, notifId);
                }
            });
        }
    }
}
