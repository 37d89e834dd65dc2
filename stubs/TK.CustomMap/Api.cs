// Stands in for TK.CustomMap 1.x's place search APIs (not served) and the PlacesAutoComplete sample's PlacesApi enum.
// The native search is the platform's (DependencyService, as in the library, or set here); Google and OSM would call
// the network, which is not here, so they find nothing.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace TK.CustomMap.Api
{
    public interface IPlaceResult
    {
        string Description { get; }
    }

    public interface INativePlacesApi
    {
        Task<IEnumerable<IPlaceResult>> GetPredictions(string query, MapSpan bounds);
    }

    public static class TKNativePlacesApi
    {
        static INativePlacesApi _instance;

        public static INativePlacesApi Instance
        {
            get => _instance ?? DependencyService.Get<INativePlacesApi>();
            set => _instance = value;
        }
    }
}

namespace TK.CustomMap.Api.Google
{
    public class GmsPlaceResult
    {
        public IEnumerable<IPlaceResult> Predictions { get; set; }
    }

    public sealed class GmsPlace
    {
        public static GmsPlace Instance { get; } = new GmsPlace();

        public Task<GmsPlaceResult> GetPredictions(string searchText) =>
            Task.FromResult(new GmsPlaceResult { Predictions = Enumerable.Empty<IPlaceResult>() });
    }
}

namespace TK.CustomMap.Api.OSM
{
    public class OsmNominatim
    {
        public static OsmNominatim Instance { get; } = new OsmNominatim();

        public Task<IEnumerable<IPlaceResult>> GetPredictions(string searchText) =>
            Task.FromResult(Enumerable.Empty<IPlaceResult>());
    }
}

namespace TK.CustomMap.Overlays
{
    // The app only imports this namespace.
    public abstract class TKOverlay
    {
    }
}

namespace PlacesAutoComplete
{
    public enum PlacesApi
    {
        Google,
        Osm,
        Native
    }
}
