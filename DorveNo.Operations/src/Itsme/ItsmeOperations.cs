/*
 * Wraps two authentication agent calls: one gets an authentication URL built from a base URL, and
 * the other exchanges an authorization code for a verification response. Each call gets its own
 * agent over the container's HttpClient, runs inside Task.Run and disposes the agent afterwards.
 * The public method names differ from the agent methods they forward to.
 */
using System.Threading.Tasks;
using Microsoft.Practices.Unity;
using DorveNo.DataTransferObjects.DTO.Itsme;
using DorveNo.ServiceAgents.Itsme;

namespace DorveNo.Operations.Itsme
{
	public class ItsmeOperations
	{
		public static Task<ItsmeAuthentificationResponse> GetUrl(string baseUrl)
		{
			return Task.Run(() =>
			{
				using (ItsmeServiceAgent sa = new ItsmeServiceAgent(MobileFabric.Infrastructure.Classes.MobileFabricApplication.Container.Resolve<System.Net.Http.HttpClient>()))
				{
					return sa.GetAuthentificationURL(baseUrl);
				}
			});
		}

		public static Task<ItsmeVerificationResponse> ExchangeCode(ItsmeAuthorizationDTO authorization)
		{
			return Task.Run(() =>
			{
				using (ItsmeServiceAgent sa = new ItsmeServiceAgent(MobileFabric.Infrastructure.Classes.MobileFabricApplication.Container.Resolve<System.Net.Http.HttpClient>()))
				{
					return sa.ExchangeAuthorizationCode(authorization);
				}
			});
		}
	}
}
