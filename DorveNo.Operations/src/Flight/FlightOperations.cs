/*
 * Looks up airlines, airports and flight status through a flight service agent. Every method
 * follows one pattern: resolve an HttpClient from the Unity container, build a new agent on it
 * inside a using block, pass the arguments through in the same order and return the agent's answer
 * from a Task.Run task. Exceptions thrown by the agent surface when the returned task is awaited.
 */
using System.Threading.Tasks;
using Microsoft.Practices.Unity;
using DorveNo.DataTransferObjects.DTO.Travel;
using DorveNo.ServiceAgents.Flight;

namespace DorveNo.Operations.Flight
{
	public class FlightOperations
	{
		public static Task<SearchAirlinesDTO> GetAirlines(string text)
		{
			return Task.Run(() =>
			{
				using (FlightServiceAgent sa = new FlightServiceAgent(MobileFabric.Infrastructure.Classes.MobileFabricApplication.Container.Resolve<System.Net.Http.HttpClient>()))
				{
					return sa.GetAirlines(text);
				}
			});
		}

		public static Task<Airport> GetAirport(string text, string token)
		{
			return Task.Run(() =>
			{
				using (FlightServiceAgent sa = new FlightServiceAgent(MobileFabric.Infrastructure.Classes.MobileFabricApplication.Container.Resolve<System.Net.Http.HttpClient>()))
				{
					return sa.GetAirport(text, token);
				}
			});
		}

		/// <summary>
		/// This forwards to the agent's GetStatus.
		/// </summary>
		public static Task<FlightStatusDTO> GetStatus(TransportDTO transport, string token)
		{
			return Task.Run(() =>
			{
				using (FlightServiceAgent sa = new FlightServiceAgent(MobileFabric.Infrastructure.Classes.MobileFabricApplication.Container.Resolve<System.Net.Http.HttpClient>()))
				{
					return sa.GetStatus(transport, token);
				}
			});
		}
	}
}
