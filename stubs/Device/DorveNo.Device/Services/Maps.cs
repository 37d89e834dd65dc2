// Stands in for the phone's map services (IMaps and TK.CustomMap's native place search): the map services are
// present; the phone's own place search has no data here, so it is recorded and finds nothing.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DorveNo.Common.Services;
using TK.CustomMap.Api;
using Xamarin.Forms.Maps;

namespace DorveNo.Phone.Services
{
    public sealed class Maps : IMaps, INativePlacesApi
    {
        public void GetPredictions(string query) => Asked.Record("place search " + query);

        public bool IsGooglePlayServicesAvailable() => true;

        public Task<IEnumerable<IPlaceResult>> GetPredictions(string query, MapSpan bounds)
        {
            GetPredictions(query);
            return Task.FromResult(Enumerable.Empty<IPlaceResult>());
        }
    }
}
