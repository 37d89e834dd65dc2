/*
 * Fetches survival guides through a SurvivalGuidesAgent that wraps an HttpClient taken from the
 * application's Unity container. Each call creates its own agent and disposes it once the agent
 * returns. GetGuides blocks the calling thread, while GetAllSurvivalGuides does the same work on a
 * thread-pool thread.
 */
using Microsoft.Practices.Unity;
using MobileFabric.Infrastructure.Classes;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Threading.Tasks;
using DorveNo.DataTransferObjects.DTO.Travel.Hozint;
using DorveNo.ServiceAgents.SurvivalGuides;

namespace DorveNo.Operations.SurvivalGuides
{
    public static class SurvivalGuidesOperations
    {

        public static ObservableCollection<SurvivalGuide> GetGuides(string country, int lang)
        {
            using (SurvivalGuidesAgent sgAgent = new SurvivalGuidesAgent(MobileFabricApplication.Container.Resolve<HttpClient>()))
            {
                return sgAgent.GetSurvivalGuides(country, lang);
            }
        }

        /// <summary>
        /// Any exception from the agent is stored in the returned task and is rethrown when the
        /// task is awaited.
        /// </summary>
        public static Task<ObservableCollection<SurvivalGuide>> GetAllSurvivalGuides(int lang)
        {
            return Task.Run(() =>
            {
                using (SurvivalGuidesAgent sgAgent = new SurvivalGuidesAgent(MobileFabricApplication.Container.Resolve<HttpClient>()))
                {
                    return sgAgent.GetAllSurvivalGuides(lang);
                }
            });
        }


    }
}
