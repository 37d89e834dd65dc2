/*
 * Shows a map on the connected-car dashboard that follows the view model's LoadLocation event. The
 * constructor builds the map in code and puts it in the grid declared in XAML. On each event, the
 * handler turns the sender into pins: one for the car, or two for each trip. It replaces all pins
 * on the shared map and then moves the map so that every pin fits.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DorveNo.Common.Classes;
using DorveNo.Common.CustomControls;
using DorveNo.Common.Helpers;
using DorveNo.ConnnectedCar.ViewModels;
using DorveNo.DataTransferObjects.DTO.Synevel;
using DorveNo.DataTransferObjects.DTO.Synevel.DtoApp;
using MobileFabric.Infrastructure.Interfaces;
using TK.CustomMap;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace DorveNo.ConnnectedCar.Views
{
    /// <summary>
    /// Connected-car dashboard: the tab bar of the view model on top, below it the tab's content,
    /// or the location map when no content is set.
    /// </summary>
    public partial class MainPage : GenericPage, IView
    {
        TKCustomMap _mapView;

        public IViewModel ViewModel
        {
            get { return (IViewModel)BindingContext; }
            set { BindingContext = value; }
        }

        public MainPage(MainViewModel viewModel)
        {
            ViewModel = viewModel;
            InitializeComponent();
            _mapView = new TKCustomMap
            {
                IsShowingUser = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // This has to come after InitializeComponent, because that call is what assigns
            // MapGrid.
            MapGrid.Children.Add(_mapView);
            viewModel.LoadLocation += ViewModel_LoadLocation;
        }

        /// <summary>
        /// The sender is the car (its current position) or a list of trips (a departure and an
        /// arrival pin each).
        /// </summary>
        void ViewModel_LoadLocation(object sender, EventArgs e)
        {
            var pins = new List<TKCustomMapPin>();
            // A car without a location, or a sender of any other type, gives no pins. The map is
            // then cleared.
            if (sender is SynevelCarData car && car.location != null)
            {
                pins.Add(new TKCustomMapPin { Position = new Position(car.location.latitude, car.location.longitude), Title = car.licenseplate, ShowCallout = true });
            }
            else if (sender is List<TripSummaryData> trips)
            {
                foreach (var trip in trips)
                {
                    // A trip with no label gets the translated "Departure" or "Arrival" text.
                    pins.Add(new TKCustomMapPin { Position = ToPosition(trip.ignitionOnLocation), Title = trip.ignitionOnLabel ?? TranslatorManager.GetTranslation("Departure"), Image = "pinDeparture.png", ShowCallout = true });
                    pins.Add(new TKCustomMapPin { Position = ToPosition(trip.ignitionOffLocation), Title = trip.ignitionOffLabel ?? TranslatorManager.GetTranslation("Arrival"), Image = "pinArrival.png", ShowCallout = true });
                }
            }
            _mapView.CustomPins = new ObservableCollection<TKCustomMapPin>(pins);
            // With no pins, the region stays as it was. Leaving here also avoids Max and Min on an
            // empty list.
            if (pins.Count == 0)
                return;

            // The region fits every pin with a 20% margin, at least a 500 m circle.
            var center = new Position((pins.Max(p => p.Position.Latitude) + pins.Min(p => p.Position.Latitude)) / 2,
                                      (pins.Max(p => p.Position.Longitude) + pins.Min(p => p.Position.Longitude)) / 2);
            // The centre is the midpoint of the pins' latitude and longitude range. The radius is
            // the distance from that centre to the farthest pin. For example, two pins 1000 m
            // apart give a radius of about 500 m, so the region is 600 m. A single pin gives 0,
            // raised to 500 and then to 600 m.
            double radius = pins.Max(p => GeoHelper.CalculateDistance(p.Position.Latitude, p.Position.Longitude, center.Latitude, center.Longitude));
            _mapView.MoveToMapRegion(MapSpan.FromCenterAndRadius(center, new Distance(Math.Max(radius, 500) * 1.2)), false);
        }

        static Position ToPosition(SynevelGpsPosition location)
        {
            // Here y is the latitude and x the longitude. A missing coordinate becomes 0.
            return new Position(location.position.y.GetValueOrDefault(), location.position.x.GetValueOrDefault());
        }
    }
}
