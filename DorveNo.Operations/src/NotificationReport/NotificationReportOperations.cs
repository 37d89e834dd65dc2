/*
 * Fetches the notification report list for a token as an ObservableCollection, which UI bindings
 * can observe for changes. The NotificationReportAgent is built around a container-resolved
 * HttpClient and disposed once the call inside Task.Run returns.
 */
using Microsoft.Practices.Unity;
using MobileFabric.Infrastructure.Classes;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Threading.Tasks;
using DorveNo.DataTransferObjects.DTO.Travel;
using DorveNo.ServiceAgents.NotificationReport;

namespace DorveNo.Operations.NotificationReport
{
    public class NotificationReportOperations
    {
        public static Task<ObservableCollection<NotificationReportDTO>> GetNotificationReport(string token)
        {
            return Task.Run(() =>
            {
                using (NotificationReportAgent agent = new NotificationReportAgent(MobileFabricApplication.Container.Resolve<HttpClient>()))
                {
                    return agent.GetNotificationReport(token);
                }
            });
        }
    }
}
