// Stands in for the phone's analytics service (IGoogleAnalyticsService): screens and events are only recorded.
using DorveNo.Common.Services;

namespace DorveNo.Phone.Services
{
    public sealed class Analytics : IGoogleAnalyticsService
    {
        public void RegisterScreen(string screenName, string screenClass = "noset") => Asked.Record("analytics screen " + screenName);

        public void TrackEvent(string category, string action, string label, string eventId = "", int eventValue = 0) =>
            Asked.Record($"analytics event {category}/{action}/{label}");
    }
}
