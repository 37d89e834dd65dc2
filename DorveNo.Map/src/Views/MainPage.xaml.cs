/*
 * Code-behind for a map home page that shows a vehicle carousel over a custom map and turns the
 * map's center into an address through the view model. View-model events drive the page: vehicle
 * loads rebuild the carousel, profile loads animate the pin, and center changes move the map. The
 * map itself is built on the first OnAppearing. The shared doSearch flag gates address lookups
 * from map property changes. Programmatic moves, address-entry focus and prediction picks switch
 * it off, and timed delays or unfocus switch it back on.
 */
using CarouselView.FormsPlugin.Abstractions;
using MobileFabric.Infrastructure.Interfaces;
using System;
using System.Linq;
using System.Threading.Tasks;
using TK.CustomMap;
using TK.CustomMap.Api;
using DorveNo.Common;
using DorveNo.Common.CustomControls;
using DorveNo.Common.Enums;
using DorveNo.Common.Helpers;
using DorveNo.Common.Interfaces;
using DorveNo.Common.Services;
using DorveNo.Map.Classes;
using DorveNo.Map.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;

namespace DorveNo.Map.Views
{
    public partial class MainPage : GenericPage, IView
    {
        /// <summary>
        /// Null until the first SetCarouselVehicles, so the previous/next commands do nothing
        /// before vehicles are shown.
        /// </summary>
        CarouselViewControl _carousel;
        CustomMapView _mapView;
        /// <summary>
        /// When true, the next map property change starts a reverse address lookup; cleared around
        /// programmatic moves and typing.
        /// </summary>
        bool doSearch;
        /// <summary>
        /// True while the patrol panel slides, blocking overlapping toggles and pan gestures until
        /// the finished callback clears it.
        /// </summary>
        bool _animationStarted;
        /// <summary>
        /// Lets OnAppearing build the map only once.
        /// </summary>
        bool _firstPassage;
        /// <summary>
        /// True while CreateView is still nudging the map toward its first region.
        /// </summary>
        bool _isLoadingMap;
        /// <summary>
        /// Span the map should show; its degree extents are kept across center changes so the zoom
        /// survives.
        /// </summary>
        MapSpan _mapCenter;

        /// <summary>
        /// Stored as the BindingContext, so XAML bindings and this property always refer to the
        /// same object.
        /// </summary>
        public new IViewModel ViewModel
        {
            get => (IViewModel)BindingContext;
            set => BindingContext = value;
        }

        public MainPage(MainPageViewModel viewModel)
        {
            NavigationPage.SetHasNavigationBar(this, false);
            DependencyService.Get<IGoogleAnalyticsService>().RegisterScreen("Home", typeof(MainPage).AssemblyQualifiedName);
            ViewModel = viewModel;
            viewModel.RemoveCarouselEvent += ViewModel_RemoveCarouselEvent;
            InitializeComponent();

            // On iOS devices reported as iPhone X, the bottom bar takes the white-label color, 20
            // units of bottom padding and a fixed height of 68.
            if (Device.OS == TargetPlatform.iOS && DependencyService.Get<IDisplay>().isIPhoneX)
            {
                CarouselVehicles.BackgroundColor = Xamarin.Forms.Color.FromHex(((IWhiteLabelSettings)viewModel.ShellViewModel).WhiteLabelSettings.homePageMap.bottomBarColor);
                CarouselVehicles.Padding = new Thickness(10, 0, 10, 20);
                CarouselVehicles.HeightRequest = 68;
            }

            entry.Unfocused += entry_Unfocused;
            entry.Focused += entry_Focused;
            predictions.ItemSelected += predictions_ItemSelected;

            _firstPassage = true;
            viewModel.CenterChanged += viewModel_CenterChanged;
            viewModel.ProfileLoaded += ViewModel_ProfileLoaded;
            viewModel.VehicleseLoaded += ViewModel_VehicleseLoaded;

            // Wraps backwards: with 3 vehicles, position 0 goes to 2.
            PreviousButton.Command = new Xamarin.Forms.Command((o) =>
            {
                if (_carousel == null)
                {
                    return;
                }

                if (_carousel.Position > 0)
                {
                    _carousel.Position--;
                }
                else
                {
                    _carousel.Position = viewModel.VehiclesList.Count - 1;
                }

                // Pushes the changed position to the page the control displays.
                _carousel.SetCurrentPage(_carousel.Position);
            });
            // Wraps forwards: with 3 vehicles, position 2 goes back to 0.
            NextButton.Command = new Xamarin.Forms.Command((o) =>
            {
                if (_carousel == null)
                {
                    return;
                }

                if (_carousel.Position < viewModel.VehiclesList.Count - 1)
                {
                    _carousel.Position++;
                }
                else
                {
                    _carousel.Position = 0;
                }

                _carousel.SetCurrentPage(_carousel.Position);
            });

            // Vehicles already loaded when the page is built are shown at once, without waiting
            // for the load event.
            if (viewModel.VehiclesList != null && viewModel.VehiclesList.Count() > 0)
            {
                SetCarouselVehicles();
            }
        }

        void ViewModel_RemoveCarouselEvent(object sender, EventArgs e)
        {
            if (_carousel != null)
            {
                CarouselVehicles.Children.Remove(_carousel);
            }
        }

        void ViewModel_VehicleseLoaded(object sender, EventArgs e)
        {
            SetCarouselVehicles();
        }

        /// <summary>
        /// Removing the old control first keeps a single carousel in the container.
        /// </summary>
        void SetCarouselVehicles()
        {
            if (_carousel != null)
            {
                CarouselVehicles.Children.Remove(_carousel);
            }

            var index = ((MainPageViewModel)ViewModel).SelectedVehicleIndex;
            // The new carousel starts at the view model's selected index.
            _carousel = new CarouselViewControl
            {
                ItemTemplate = new VehiclesListTemplateSelector(),
                Orientation = CarouselView.FormsPlugin.Abstractions.Orientation.Horizontal,
                BackgroundColor = Xamarin.Forms.Color.Transparent,
                BindingContext = ViewModel,
                ShowIndicators = true,
                PageIndicatorTintColor = Xamarin.Forms.Color.Gray,
                CurrentPageIndicatorTintColor = Xamarin.Forms.Color.White,
                TranslationY = 5,
                InterPageSpacingColor = Xamarin.Forms.Color.Transparent,
                Position = index
            };
            var _vm = ViewModel as MainPageViewModel;
            if (_vm == null)
            {
                return;
            }

            _carousel.ItemsSource = _vm.VehiclesList;
            // The two-way binding keeps the swipe position and SelectedVehicleIndex in step.
            _carousel.SetBinding(CarouselViewControl.PositionProperty, "SelectedVehicleIndex", BindingMode.TwoWay);

            // Index 0 places the carousel before the container's other children.
            CarouselVehicles.Children.Insert(0, _carousel);
        }

        void ViewModel_ProfileLoaded(object sender, EventArgs e)
        {
            AnimatePin();
        }

        /// <summary>
        /// Waits 2 s, then springs PinCar from its current offset to -17 over 1000 ms, committed on
        /// the main thread.
        /// </summary>
        async void AnimatePin()
        {
            await Task.Delay(2000);

            var storyboard = new Animation();
            var pinAnimation = new Animation(d => PinCar.TranslationY = d, PinCar.TranslationY, -17, Easing.SpringOut);

            storyboard.Add(0, 1, pinAnimation);

            Device.BeginInvokeOnMainThread(() =>
            {
                storyboard.Commit(PinCar, "PinAnim", length: 1000);
            });
        }

        private void ViewModel_PatrolNumberLoaded(object sender, EventArgs e)
        {
            // Only the default white label uses the patrol panel.
            if (((IWhiteLabelSettings)ViewModel.ShellViewModel).WhiteLabelIdentifier != WhiteLabelIdentifiers.Default)
            {
                return;
            }

            if (!_animationStarted)
            {
                _animationStarted = true;
                // Hidden panel: made visible, slid to 0 over 750 ms, then marked shown. Shown
                // panel: slid from 0 to -96 over 500 ms, then marked hidden and made invisible.
                if (!((MainPageViewModel)ViewModel).ShowPatrolNumber)
                {
                    _patrolNumberGrid.IsVisible = true;
                    var anim = new Animation(d => _patrolNumberGrid.TranslationY = d, _patrolNumberGrid.TranslationY, 0, Easing.CubicInOut);

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        anim.Commit(_patrolNumberGrid, "FadeIn", length: 750, finished: (action, b) =>
                        {
                            ((MainPageViewModel)ViewModel).ShowPatrolNumber = true;
                            _animationStarted = false;
                        });
                    });
                }
                else
                {
                    var anim = new Animation(d => _patrolNumberGrid.TranslationY = d, 0, -96, Easing.CubicInOut);

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        anim.Commit(_patrolNumberGrid, "FadeOut", length: 500, finished: (action, b) =>
                        {
                            _animationStarted = false;
                            ((MainPageViewModel)ViewModel).ShowPatrolNumber = false;
                            _patrolNumberGrid.IsVisible = false;
                        });
                    });
                }
            }
        }

        /// <summary>
        /// Ignored while the panel animates or is hidden.
        /// </summary>
        public void SliderTapped(object sender, PanUpdatedEventArgs e)
        {
            if (_animationStarted || !((MainPageViewModel)ViewModel).ShowPatrolNumber)
            {
                return;
            }

            switch (e.StatusType)
            {
                case GestureStatus.Running:
                    // Negative TotalY means an upward drag. Each running update of such a pan asks
                    // the view model to hide the panel.
                    if (e.TotalY < 0)
                    {
                        (ViewModel as MainPageViewModel).HidePatrolNumber();
                    }
                    break;
            }
        }

        async void viewModel_CenterChanged(object sender, EventArgs e)
        {
            Position position;
            try
            {
                // The sender carries the new Position; a failed cast ends the handler silently.
                position = (Position)sender;

                ((MainPageViewModel)ViewModel).MapCenter = position;

                // First center (or a span with zero latitude extent) uses zoom 17: 360 / 2^17 ≈
                // 0.00275 degrees per side. Math.Pow makes this a double.
                if (_mapCenter == null || _mapCenter.LatitudeDegrees == 0)
                {
                    var zoomLevel = 17; // between 1 and 18 
                    var latlongDeg = 360 / Math.Pow(2, zoomLevel);
                    _mapCenter = new MapSpan(position, latlongDeg, latlongDeg);
                }
                else
                {
                    _mapCenter = new MapSpan(position, _mapCenter.LatitudeDegrees, _mapCenter.LongitudeDegrees);
                }
            }
            catch (Exception)
            {
                return;
            }

            // Lookups pause so the move below does not start its own search through
            // MapView_PropertyChanged.
            doSearch = false;
            try
            {
                if (_mapView != null)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Jumps without animation to a 150 m radius around the position.
                        _mapView?.MoveToMapRegion(MapSpan.FromCenterAndRadius(position, new Distance(150)), false);
                    });
                }
            }
            catch (Exception)
            {
            }
            // After 200 ms the view model resolves the address of the map's reported center.
            // doSearch comes back 350 ms later, once the move's property changes have passed.
            Task.Run(async () =>
            {
                await Task.Delay(200);
                if (_mapView != null)
                {
                    ((MainPageViewModel)ViewModel).GetAddressAndSetCenter(_mapView.MapCenter);
                }
                await Task.Delay(350);
                doSearch = true;
            });
        }

        private void predictions_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Pauses map-driven lookups while the picked prediction is handled; unfocus or later
            // timers re-enable them.
            doSearch = false;
            ((MainPageViewModel)ViewModel).PredictionSelected(e.SelectedItem as IPlaceResult);
        }

        private void entry_Focused(object sender, FocusEventArgs e)
        {
            // While typing, map lookups and the view model's _movingMap flag are off.
            doSearch = false;
            ((MainPageViewModel)ViewModel)._movingMap = false;
        }

        /// <summary>
        /// Leaving the entry closes the prediction list and restores map-driven lookups.
        /// </summary>
        private void entry_Unfocused(object sender, FocusEventArgs e)
        {
            ((MainPageViewModel)ViewModel).IsShowingPredictions = false;
            ((MainPageViewModel)ViewModel)._movingMap = true;
            doSearch = true;
        }

        /// <summary>
        /// Builds the map centered on the view model's MapCenter at zoom 17.
        /// </summary>
        private async void CreateView()
        {
            var center = ((MainPageViewModel)ViewModel).MapCenter;
            var zoomLevel = 17; // between 1 and 18 
            var latlongDeg = 360 / Math.Pow(2, zoomLevel);
            // An existing span with zero latitude extent is kept as is; otherwise the span is
            // rebuilt.
            if (_mapCenter == null || _mapCenter.LatitudeDegrees != 0)
            {
                _mapCenter = new MapSpan(center, latlongDeg, latlongDeg);
            }

            _mapView = new CustomMapView(_mapCenter);

            _isLoadingMap = true;
            _mapView.IsRegionChangeAnimated = true;

            _mapView.IsShowingUser = ((MainPageViewModel)ViewModel).ShowUserLocation;
            _mapView.PropertyChanged += MapView_PropertyChanged;

            Device.BeginInvokeOnMainThread(() =>
            {
                // Adding to the layout happens on the main thread.
                _baseLayout.Children.Add(_mapView);
            });

            var counter = 0;
            // Re-issues the move every 500 ms until GeoHelper.IsSameZone matches the span or 10
            // tries pass (about 5 s).
            while (!GeoHelper.IsSameZone(_mapCenter, _mapView.MapRegion) && counter < 10)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (_mapView != null)
                    {
                        _mapView.MoveToMapRegion(_mapCenter, false);
                    }
                });
                await Task.Delay(500);
                counter++;
            }

            _isLoadingMap = false;
        }

        /// <summary>
        /// Forwards each new user location to the view model.
        /// </summary>
        private void _mapView_UserLocationChanged(object sender, TKGenericEventArgs<Position> e)
        {
            ((MainPageViewModel)ViewModel).SetCurrentPositionExecute(e.Value);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ((MainPageViewModel)ViewModel).NavigatedFrom();
        }

        /// <summary>
        /// The map is created only on the first appearance. Later appearances only resync
        /// IsShowingUser and re-enable lookups.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (_firstPassage)
            {
                CreateView();
                // Android devices without Google Play Services get no address entry.
                if (Device.OS == TargetPlatform.Android && !DependencyService.Get<IMaps>().IsGooglePlayServicesAvailable())
                {
                    EntryAddress.IsVisible = false;
                }
                _firstPassage = false;
            }

            if (_mapView != null)
            {
                _mapView.IsShowingUser = ((MainPageViewModel)ViewModel).ShowUserLocation;
            }

            doSearch = true;
        }

        /// <summary>
        /// Hides the address entry and buttons for 200 ms, then shows them again.
        /// </summary>
        private async void MapView_HideButtons(object sender, System.ComponentModel.PropertyChangingEventArgs e)
        {
            EntryAddress.IsVisible = false;
            ButtonGrid.IsVisible = false;
            await Task.Delay(200);
            EntryAddress.IsVisible = true;
            ButtonGrid.IsVisible = true;
        }

        /// <summary>
        /// Any map property change, not only the region, triggers a lookup when enabled.
        /// </summary>
        async void MapView_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (doSearch)
            {
                // Turning the flag off before awaiting throttles lookups to at most one per 1.5 s.
                doSearch = false;
                if (_mapView.MapRegion != null)
                {
                    ((MainPageViewModel)ViewModel).GetAddressAndSetCenter(_mapView.MapRegion.Center);
                }
                await Task.Delay(1500);
                doSearch = true;
            }
        }
    }
}
