/*
 * Builds a custom map in code at construction and adds it to the base layout declared in XAML. The
 * map's center, region, functions and user display are bound by property name to whatever binding
 * context is set later.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Maps;
using TK.CustomMap;
using DorveNo.TrackAndTrace.ViewModels;

namespace DorveNo.TrackAndTrace.UserControls
{
    public partial class TTMap : ContentView
    {
        #region Private properties

        private MapSpan _initMapSpan;
        private TKCustomMap _mapView;
        private Position _userLocation;

        #endregion

        #region Constructor

        public TTMap()
        {
            InitializeComponent();
            CreateView();
        }

        #endregion

        #region Private methods

        private void CreateView()
        {
            // Nothing assigns _userLocation before this, so it holds its default Position and the
            // starting span has a zero-kilometer radius around it.
            _initMapSpan = MapSpan.FromCenterAndRadius(_userLocation, Distance.FromKilometers(0));

            _mapView = new TKCustomMap(_initMapSpan);
            _mapView.SetBinding(TKCustomMap.MapCenterProperty, "MapCenter");
            _mapView.SetBinding(TKCustomMap.MapRegionProperty, "MapRegion");
            _mapView.SetBinding(TKCustomMap.MapFunctionsProperty, "MapFunctions");
            _mapView.SetBinding(Map.IsShowingUserProperty, "IsShowingUser");
            _mapView.IsRegionChangeAnimated = true;
            _mapView.IsShowingUser = false;
            _mapView.HorizontalOptions = LayoutOptions.FillAndExpand;
            _mapView.VerticalOptions = LayoutOptions.FillAndExpand;
            // _baseLayout is created by InitializeComponent, so this has to run after it, as the
            // constructor does.
            this._baseLayout.Children.Add(_mapView);
        }

        #endregion
    }
}
