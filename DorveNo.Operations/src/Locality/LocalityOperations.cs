/*
 * Wraps the locality service agent's search in a task so callers get a SearchDestinationDTO
 * without touching the agent. Each call builds a fresh agent around an HttpClient resolved from
 * the Unity container.
 */
using Microsoft.Practices.Unity;
using MobileFabric.Infrastructure.Classes;
using System.Net.Http;
using System.Threading.Tasks;
using DorveNo.DataTransferObjects.DTO.Travel;
using DorveNo.ServiceAgents.Locality;

namespace DorveNo.Operations.Locality
{
    public class LocalityOperations
    {

        public static Task<SearchDestinationDTO> GetLocality(SearchLocality searchLocality)
        {
            return Task.Run(() =>
            {
                // The using block disposes the agent when the lambda returns, so no agent outlives
                // a single search.
                using (LocalityServiceAgent agent = new LocalityServiceAgent(MobileFabricApplication.Container.Resolve<HttpClient>()))
                {
                    return agent.GetLocality(searchLocality);
                }
            });
        }
    }
}
