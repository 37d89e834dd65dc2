/*
 * Place predictions for a query, and a Google Play services availability check.
 */
namespace DorveNo.Common.Services
{
	public interface IMaps
	{
		void GetPredictions(string query);
		bool IsGooglePlayServicesAvailable();
	}
}
