using TK.CustomMap;
using Xamarin.Forms.Maps;

namespace DorveNo.Common.CustomControls
{
    /// <summary>
    /// The map of the Map module, opened on the given region.
    /// </summary>
    public class CustomMapView : TKCustomMap
    {
        public CustomMapView(MapSpan region) : base(region)
        {
        }
    }
}
