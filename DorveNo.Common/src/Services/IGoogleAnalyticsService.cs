/*
 * Analytics contract for screen views and events; screenClass defaults to "noset" and eventValue
 * to 0.
 */
namespace DorveNo.Common.Services
{
	public interface IGoogleAnalyticsService
	{
		void RegisterScreen(string screenName, string screenClass = "noset");
		void TrackEvent(string category, string action, string label, string eventId = "", int eventValue = 0);
	}
}
