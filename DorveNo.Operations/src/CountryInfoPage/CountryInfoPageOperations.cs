/*
 * Fetches country lists and travel details in a given language through a country-info service
 * agent. Each method resolves an HttpClient from the application's Unity container, wraps it in a
 * new agent, makes one call and disposes the agent once that call returns. GetCountries and
 * GetAllDetails run through Task.Run, so callers await a task.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Microsoft.Practices.Unity;
using DorveNo.DataTransferObjects.DTO.Travel;
using DorveNo.DataTransferObjects.DTO.Travel.Hozint;
using DorveNo.ServiceAgents.CountryInfoPage;

namespace DorveNo.Operations.CountryInfoPage
{
	public static class CountryInfoPageOperations
	{
		public static Task<ObservableCollection<Country>> GetCountries(int lang)
		{
			return Task.Run(() =>
			{
				using (CountryInfoPageAgent sa = new CountryInfoPageAgent(MobileFabric.Infrastructure.Classes.MobileFabricApplication.Container.Resolve<System.Net.Http.HttpClient>()))
				{
					return sa.GetCountries(lang);
				}
			});
		}

		/// <summary>
		/// Unlike its siblings this is not wrapped in a task, so it runs on the caller's thread and
		/// returns only after the agent returns.
		/// </summary>
		public static TravelDetail GetDetails(string country, int lang)
		{
			using (CountryInfoPageAgent sa = new CountryInfoPageAgent(MobileFabric.Infrastructure.Classes.MobileFabricApplication.Container.Resolve<System.Net.Http.HttpClient>()))
			{
				return sa.GetDetails(country, lang);
			}
		}

		public static Task<ObservableCollection<TravelDetail>> GetAllDetails(int lang)
		{
			return Task.Run(() =>
			{
				using (CountryInfoPageAgent sa = new CountryInfoPageAgent(MobileFabric.Infrastructure.Classes.MobileFabricApplication.Container.Resolve<System.Net.Http.HttpClient>()))
				{
					return sa.GetAllDetails(lang);
				}
			});
		}
	}
}
