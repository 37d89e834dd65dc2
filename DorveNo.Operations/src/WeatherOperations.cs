/*
 * Runs one weather lookup for a trip on a thread-pool thread through an agent that is created for
 * the call and disposed afterwards.
 */
using MobileFabric.Infrastructure.Classes;
using Microsoft.Practices.Unity;
using System.Net.Http;
using System.Threading.Tasks;
using DorveNo.DataTransferObjects.DTO.Travel;
using DorveNo.ServiceAgents.Weather;

namespace DorveNo.Operations
{
    public class WeatherOperations
    {
        public static Task<Weather> GetWeatherByTrip(Trip trip, string token)
        {
            return Task.Run(() =>
            {
                using (WheatherServiceAgent wheatherAgent = new WheatherServiceAgent(MobileFabricApplication.Container.Resolve<HttpClient>()))
                {
                    // Only the title is copied into a new Trip, so no other field of the caller's
                    // trip reaches the agent. A null trip throws here, which faults the returned
                    // task.
                    Trip tripToSearch = new Trip() { Title = trip.Title };
                    return wheatherAgent.GetWeatherByTrip(tripToSearch, token);
                }
            });
        }


    }
}
