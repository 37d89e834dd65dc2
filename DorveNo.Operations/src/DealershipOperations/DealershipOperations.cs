/*
 * Loads the dealers for an app and skin id, and marks one dealer as the user's favourite, both
 * through a dealership service agent. Each call builds a fresh agent over the container's
 * HttpClient, runs on a thread-pool thread via Task.Run and disposes the agent once the call
 * returns.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Practices.Unity;
using DorveNo.DataTransferObjects.DTO;
using DorveNo.ServiceAgents.Dealership;

namespace DorveNo.Operations.DealershipOperations
{
	public class DealershipOperations
	{
		public static Task<List<Dealer>> GetDealers(string token, int appId, int skinId)
		{
			return Task.Run(() =>
			{
				using (DealershipServiceAgent sa = new DealershipServiceAgent(MobileFabric.Infrastructure.Classes.MobileFabricApplication.Container.Resolve<System.Net.Http.HttpClient>()))
				{
					return sa.GetDealers(token, appId, skinId);
				}
			});
		}

		public static Task<bool> SetFavoriteDealer(string token, int dealerId)
		{
			return Task.Run(() =>
			{
				using (DealershipServiceAgent sa = new DealershipServiceAgent(MobileFabric.Infrastructure.Classes.MobileFabricApplication.Container.Resolve<System.Net.Http.HttpClient>()))
				{
					return sa.SetFavoriteDealer(token, dealerId);
				}
			});
		}
	}
}
