/*
 * Shows one trip on a TK custom map. When the view model already holds trip data, the constructor
 * fits the map's first region around the departure and arrival positions; otherwise it creates a
 * map with its default region. Each LoadLocation event from the view model then recenters the map
 * and sets departure and arrival pins, leaving out any point whose time is earlier than the user
 * profile's creation date. The four bounding-box fields are shared state: reset, widened by
 * CheckPosition for each point, then read by GetCenterMapSpan, so those calls must come in that
 * order.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using DorveNo.Common.Constants;
using DorveNo.Common.CustomControls;
using DorveNo.Common.Helpers;
using DorveNo.ConnnectedCar.ViewModels;
using DorveNo.DataTransferObjects.DTO;
using DorveNo.DataTransferObjects.DTO.Synevel;
using TK.CustomMap;

using PointXF = Xamarin.Forms.Point;
using MapsPosition = Xamarin.Forms.Maps.Position;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using MobileFabric.Infrastructure.Classes;
using MobileFabric.Infrastructure.Interfaces;

namespace DorveNo.ConnnectedCar.Views
{
    public partial class TripDetailPage : GenericPage, IView
    {
        /// <summary>
        /// The view model is the page's BindingContext, so setting this property also rebinds the
        /// page.
        /// </summary>
        public IViewModel ViewModel
        {
            get
            {
                return (IViewModel)this.BindingContext;
            }
            set
            {
                this.BindingContext = value;
            }
        }

        /// <summary>
        /// Bounding box of the positions checked since the last reset; the -4000/4000 start values
        /// lie outside any latitude or longitude, so the first CheckPosition replaces all four.
        /// </summary>
        private double _latMax;

        private double _latMin;

        private double _lngMax;

        private double _lngMin;

        /// <summary>
        /// Both constructor paths create it through CreateView; ViewModel_LoadLocation waits for it
        /// before moving the map.
        /// </summary>
        TKCustomMap _mapView;

        public TripDetailPage(TripDetailViewModel viewModel)
        {
            NavigationPage.SetHasNavigationBar(this, false);
            this.ViewModel = viewModel;
            this.InitializeComponent();
            if (viewModel.TripData == null)
            {
                CreateView();
            }
            else
            {
                LoadMap(viewModel.TripData);
            }
            viewModel.LoadLocation += ViewModel_LoadLocation;
        }

        async void ViewModel_LoadLocation(object sender, EventArgs e)
        {
            // TripData is read again at event time, so it can differ from the value the
            // constructor saw.
            var trip = (ViewModel as TripDetailViewModel).TripData;
            List<TKCustomMapPin> pins = new List<TKCustomMapPin>();

            if (trip != null)
            {
                _latMax = -4000;
                _latMin = 4000;
                _lngMax = -4000;
                _lngMin = 4000;

                // The profile's CreationDate is the cutoff: trip points timed before it get no
                // pin.
                var myProfile = (ViewModel as TripDetailViewModel).ShellViewModel.GetUser<LorreVikProfile>();
                bool departurePositionOutOfRange = false;
                bool arrivalPositionOutOfRange = false;
                //departure pin
                MapsPosition departurePosition = new MapsPosition(trip.ignitionOnLocation.position.y.GetValueOrDefault(), trip.ignitionOnLocation.position.x.GetValueOrDefault());
                // The point widens the box even if its pin is hidden below; the box-based span is
                // only kept when both pins are shown.
                CheckPosition(departurePosition);
                if (
                    DateHelper.UnixTimeStampToDateTime((trip.ignitionOnLocation?.positionTime).GetValueOrDefault()) >= myProfile.CreationDate
                )
                {
                    TKCustomMapPin departurePin = new TKCustomMapPin()
                    {
                        Position = departurePosition,
                        Title = Common.Classes.TranslatorManager.GetTranslation("Departure"),
                        Image = "pinDeparture.png",
                        ShowCallout = true,
                        Anchor = new PointXF(0.5, 1),
                        IsDraggable = false,
                    };
                    pins.Add(departurePin);
                }
                else
                {
                    departurePositionOutOfRange = true;
                }
                //arrival pin
                MapsPosition arrivalPosition = new MapsPosition(trip.ignitionOffLocation.position.y.GetValueOrDefault(), trip.ignitionOffLocation.position.x.GetValueOrDefault());
                CheckPosition(arrivalPosition);
                if (
                    DateHelper.UnixTimeStampToDateTime((trip.ignitionOffLocation?.positionTime).GetValueOrDefault()) >= myProfile.CreationDate
                )
                {
                    TKCustomMapPin arrivalPin = new TKCustomMapPin()
                    {
                        Position = arrivalPosition,
                        Title = Common.Classes.TranslatorManager.GetTranslation("Arrival"),
                        Image = "pinArrival.png",
                        ShowCallout = true,
                        Anchor = new PointXF(0.5, 1),
                        IsDraggable = false,
                    };
                    pins.Add(arrivalPin);
                }
                else
                {
                    arrivalPositionOutOfRange = true;
                }

                // Span choice: both shown gives the box around both; one hidden gives a fixed span
                // on the visible point; both hidden gives a span on the ModuleConstants touring
                // point.
                bool bothOutOfRange = departurePositionOutOfRange && arrivalPositionOutOfRange;

                MapSpan centerMap = GetCenterMapSpan();
                if (bothOutOfRange)
                    centerMap = GetCenterMapSpan(ModuleConstants.TouringLat, ModuleConstants.TouringLon);
                else if (departurePositionOutOfRange)
                    centerMap = GetCenterMapSpan(arrivalPosition.Latitude, arrivalPosition.Longitude);
                else if (arrivalPositionOutOfRange)
                    centerMap = GetCenterMapSpan(departurePosition.Latitude, departurePosition.Longitude);


                // Polls up to 10 times at 500 ms, about 5 seconds at most; if the map is still
                // null the region and pins are dropped.
                for (int i = 0; _mapView == null && i < 10; i++)
                {
                    await Task.Delay(500);
                }

                if (_mapView != null)
                {
                    _mapView.MoveToMapRegion(centerMap, false);
                    // The whole pin collection is replaced, so repeated events don't pile up pins.
                    _mapView.CustomPins = new ObservableCollection<TKCustomMapPin>(pins);
                }
            }
        }

        /// <summary>
        /// Only fits the map's first region around both points; no pins are placed here.
        /// </summary>
        private async void LoadMap(TripSummaryData trip)
        {
            if (trip != null)
            {

                _latMax = -4000;
                _latMin = 4000;
                _lngMax = -4000;
                _lngMin = 4000;

                MapsPosition departurePosition = new MapsPosition(trip.ignitionOnLocation.position.y.GetValueOrDefault(), trip.ignitionOnLocation.position.x.GetValueOrDefault());
                CheckPosition(departurePosition);
                MapsPosition arrivalPosition = new MapsPosition(trip.ignitionOffLocation.position.y.GetValueOrDefault(), trip.ignitionOffLocation.position.x.GetValueOrDefault());
                CheckPosition(arrivalPosition);

                //once the max and min distance is calculated, we instanciate the map
                MapSpan centerMap = GetCenterMapSpan();
                CreateView(centerMap);
            }
        }

        /// <summary>
        /// With no span the map is created with TKCustomMap's default region.
        /// </summary>
        private void CreateView(MapSpan center = null)
        {
            if (center == null)

            {
                _mapView = new TKCustomMap();
            }
            else
            {
                _mapView = new TKCustomMap(center);
            }
            // Center, region, map functions and the show-user flag are bound to view model
            // properties by those names.
            _mapView.SetBinding(TKCustomMap.MapCenterProperty, "MapCenter");
            _mapView.SetBinding(TKCustomMap.MapRegionProperty, "MapRegion");
            _mapView.SetBinding(TKCustomMap.MapFunctionsProperty, "MapFunctions");
            _mapView.SetBinding(TKCustomMap.IsShowingUserProperty, "IsShowingUser");
            _mapView.IsRegionChangeAnimated = true;
            _mapView.IsShowingUser = false;
            _mapView.HorizontalOptions = LayoutOptions.FillAndExpand;
            _mapView.VerticalOptions = LayoutOptions.FillAndExpand;
            // Each call adds another map to _baseLayout; the constructor calls it once, on one of
            // its two paths.
            _baseLayout.Children.Add(_mapView);
        }

        /// <summary>
        /// Widens the box to include p, e.g. a box of latitudes 48.0 to 48.1 checked with 48.2 ends
        /// as 48.0 to 48.2.
        /// </summary>
        public void CheckPosition(MapsPosition p)
        {
            _latMax = _latMax < p.Latitude ? p.Latitude : _latMax;
            _latMin = _latMin > p.Latitude ? p.Latitude : _latMin;
            _lngMax = _lngMax < p.Longitude ? p.Longitude : _lngMax;
            _lngMin = _lngMin > p.Longitude ? p.Longitude : _lngMin;
        }

        public MapSpan GetCenterMapSpan()
        {
            // Center of the box: latitudes 48.0 and 48.2 with longitudes 2.0 and 2.4 give (48.1,
            // 2.2).
            MapsPosition centerPosition = new MapsPosition((_latMax + _latMin) / 2, (_lngMax + _lngMin) / 2);
            // The radius is the distance from the corner at minimum latitude and longitude to the
            // center, half the box diagonal, which Distance below takes as meters.
            double minDistance = GeoHelper.CalculateDistance(_latMin, _lngMin, centerPosition.Latitude, centerPosition.Longitude);
            // Zero when both points coincide or only one was checked, since the box then collapses
            // onto that point.
            if (minDistance == 0)
                minDistance = 500;//500m circle if only one position
            // The 1.2 factor adds a 20% margin so both ends fit, e.g. 1000 m becomes 1200 m.
            Distance centerRadius = new Distance(minDistance * 1.2);
            MapSpan centerMap = MapSpan.FromCenterAndRadius(centerPosition, centerRadius);

            return centerMap;
        }

        public MapSpan GetCenterMapSpan(double lat, double lon)
        {
            MapsPosition centerPosition = new MapsPosition(lat, lon);
            // Always a 600 m radius after the 1.2 factor, whatever the trip's extent.
            double minDistance = 500;//500m circle if only one position
            Distance centerRadius = new Distance(minDistance * 1.2);
            MapSpan centerMap = MapSpan.FromCenterAndRadius(centerPosition, centerRadius);

            return centerMap;
        }
    }
}
