/*
 * Retrieves reports from a report service agent. It can fetch a list filtered by a flag and a
 * language, a list for one locality, or a single report by id. Each method builds its own agent
 * over the HttpClient resolved from the Unity container and runs the call through Task.Run. The
 * agent is disposed after the call, so no agent is shared between calls.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Microsoft.Practices.Unity;
using DorveNo.DataTransferObjects.DTO.Travel.Hozint;
using DorveNo.ServiceAgents.Hozint;

namespace DorveNo.Operations.Hozint
{
	public class HozintOperations
	{
		public static Task<ObservableCollection<Report>> GetReports(string token, bool isHozintReport, int lang)
		{
			return Task.Run(() =>
			{
				using (HozintServiceAgent sa = new HozintServiceAgent(MobileFabric.Infrastructure.Classes.MobileFabricApplication.Container.Resolve<System.Net.Http.HttpClient>()))
				{
					return sa.GetReports(token, isHozintReport, lang);
				}
			});
		}

		public static Task<ObservableCollection<Report>> GetReportsByLocality(string token, string locality)
		{
			return Task.Run(() =>
			{
				using (HozintServiceAgent sa = new HozintServiceAgent(MobileFabric.Infrastructure.Classes.MobileFabricApplication.Container.Resolve<System.Net.Http.HttpClient>()))
				{
					return sa.GetReportsByLocality(token, locality);
				}
			});
		}

		/// <summary>
		/// Returns one Report for the given id and, unlike the other two calls, sends no token.
		/// </summary>
		public static Task<Report> GetReportsById(string id)
		{
			return Task.Run(() =>
			{
				using (HozintServiceAgent sa = new HozintServiceAgent(MobileFabric.Infrastructure.Classes.MobileFabricApplication.Container.Resolve<System.Net.Http.HttpClient>()))
				{
					return sa.GetReportsById(id);
				}
			});
		}
	}
}
