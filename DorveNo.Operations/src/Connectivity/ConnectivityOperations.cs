/*
 * Asks a connectivity service agent whether the remote end is reachable, running the call on a
 * thread-pool thread and returning the answer as a task.
 */
using System.Threading.Tasks;
using Microsoft.Practices.Unity;
using DorveNo.ServiceAgents.Connectivity;

namespace DorveNo.Operations.Connectivity
{
	public class ConnectivityOperations
	{
		public static Task<bool> IsRemoteReachableAsync()
		{
			return Task.Run(() =>
			{
				using (ConnectivityServiceAgent sa = new ConnectivityServiceAgent(MobileFabric.Infrastructure.Classes.MobileFabricApplication.Container.Resolve<System.Net.Http.HttpClient>()))
				{
					return sa.IsRemoteReachable();
				}
			});
		}
	}
}
