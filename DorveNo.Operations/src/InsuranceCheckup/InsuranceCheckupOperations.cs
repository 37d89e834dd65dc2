/*
 * Requests an insurance checkup for the given insurance details and language id. Both values go to
 * a checkup agent that is created over the container's HttpClient, run via Task.Run and disposed
 * when it returns.
 */
using System.Threading.Tasks;
using Microsoft.Practices.Unity;
using DorveNo.DataTransferObjects.DTO.Travel;
using DorveNo.ServiceAgents.InsuranceCheckup;

namespace DorveNo.Operations.InsuranceCheckup
{
	public class InsuranceCheckupOperations
	{
		public static Task<InsuranceReturn> GetInsuranceCheckUp(InsuranceInfo info, int idLanguage)
		{
			return Task.Run(() =>
			{
				using (InsuranceCheckupAgent sa = new InsuranceCheckupAgent(MobileFabric.Infrastructure.Classes.MobileFabricApplication.Container.Resolve<System.Net.Http.HttpClient>()))
				{
					return sa.GetInsuranceCheckUp(info, idLanguage);
				}
			});
		}
	}
}
