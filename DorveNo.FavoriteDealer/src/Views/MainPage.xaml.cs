/*
 * Shows dealers as pins on a custom map and in a searchable list, and slides a search panel and a
 * dealer summary panel in and out. The constructor builds the map through CreateView and then
 * wires list selection, search text and four view-model events. CreatePins downloads two pin
 * images once, caches their bytes in fields and rebuilds every pin. It runs either from CreateView
 * after the map region is set, or from DealersSetEvent once _mapLoaded is true. Tapping a list row
 * or a map pin both end in OpenDealerResume, which zooms to the dealer and slides the summary up.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using TK.CustomMap;
using System.Collections.Generic;
using DorveNo.Common.CustomControls;
using DorveNo.Common.Interfaces;
using DorveNo.Common.Constants;
using DorveNo.Common.Extensions;
using DorveNo.FavoriteDealer.ViewModels;
using MobileFabric.Infrastructure.Interfaces;
using DorveNo.Common.Helpers;
using System.IO;
using System.Linq;
using DorveNo.Common.Converters;
using DorveNo.DataTransferObjects.DTO;

namespace DorveNo.FavoriteDealer.Views
{
    public partial class MainPage : GenericPage, IView
    {
        /// <summary>
        /// True while a search-panel animation runs. The open and close handlers both check and set
        /// it, and the animation's finished callback clears it, so a request made during the 500 ms
        /// run is dropped rather than queued.
        /// </summary>
        private bool _animationStarted;
        private TKCustomMap _mapView;
        /// <summary>
        /// Set by CreateView only after its region retries end. Until then DealersSetEvent skips
        /// pin building, because CreateView builds the pins itself when it finishes.
        /// </summary>
        private bool _mapLoaded;
        /// <summary>
        /// Pin image bytes stay cached after the first successful download, so later CreatePins
        /// calls skip the network.
        /// </summary>
        private byte[] _pinArray, _favPinArray, _logoArray;

        /// <summary>
        /// Wraps BindingContext, so assigning the view model here is what lets both the XAML
        /// bindings and the map bindings set in CreateView resolve.
        /// </summary>
        public IViewModel ViewModel
        {
            set { BindingContext = value; }
            get { return (IViewModel)BindingContext; }
        }

        public MainPage(MainPageViewModel viewModel)
        {
            NavigationPage.SetHasNavigationBar(this, false);
            // This must come before CreateView, which casts ViewModel right away to read
            // ShowUserLocation, the favorite dealer and Dealers.
            ViewModel = viewModel;
            InitializeComponent();
            // CreateView is async void, so the constructor goes on to wire the events while the
            // map region is still being set.
            CreateView();
            DealersList.ItemSelected += DealersList_ItemSelected;
            SearchEntry.TextChanged += SearchEntry_TextChanged;
            viewModel.OpenSearchEvent += ViewModel_OpenSearchEvent;
            viewModel.DealersSetEvent += ViewModel_DealersSetEvent;
            viewModel.CloseSearchEvent += ViewModel_CloseSearchEvent;
            viewModel.CloseDealerResumeEvent += ViewModel_CloseDealerResumeEvent;
        }
        /// <summary>
        /// Every text change goes to SearchDealer, including the reset to empty after search
        /// closes.
        /// </summary>
        private void SearchEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            (ViewModel as MainPageViewModel).SearchDealer(SearchEntry.Text);
        }

        private void ViewModel_DealersSetEvent(object sender, EventArgs e)
        {
            if(_mapLoaded)
            {
                CreatePins();
            }            
        }
        private void DealersList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e == null)
                return;

            // Setting SelectedItem back to null at the end raises ItemSelected again. This check
            // makes that second call do nothing and lets the same row be tapped again.
            if (((ListView)sender).SelectedItem != null)
            {
                SearchEntry.Unfocus();
                var vm = ViewModel as MainPageViewModel;
                vm.SelectedDealer = ((ListView)sender).SelectedItem as Dealer;
                // For example, PostalCode "0150" and City "Town" give "0150 Town".
                vm.SelectedAddressDealer = vm.SelectedDealer.PostalCode + " " + vm.SelectedDealer.City;
                ViewModel_CloseSearchEvent(this, null);
                OpenDealerResume();
                ((ListView)sender).SelectedItem = null;
            }
        }

        /// <summary>
        /// Closing runs in reverse order of opening. The first 30% of 500 ms (150 ms) fades the
        /// backdrop alpha from 0.8 to 0, then the last 350 ms slides the grid from 0 down to
        /// TranslationSearchGrid.
        /// </summary>
        private void ViewModel_CloseSearchEvent(object sender, EventArgs e)
        {
            if (!_animationStarted)
            {
                _animationStarted = true;
                (ViewModel as MainPageViewModel).IsSearchOpen = false;

                var storyboard = new Animation();
                var sb = new Animation(d => SearchGrid.TranslationY = d, 0, (ViewModel as MainPageViewModel).TranslationSearchGrid, Easing.CubicOut);
                var fadeIn = new Animation(a => SearchGrid.BackgroundColor = Color.FromHsla(0, 0, 0, a), 0.8, 0, Easing.CubicOut);
                storyboard.Add(0, 0.3, fadeIn);
                storyboard.Add(0.3, 1, sb);

                Device.BeginInvokeOnMainThread(() =>
                {
                    // 16 ms per frame over 500 ms; the finished callback is what frees
                    // _animationStarted for the next open or close.
                    storyboard.Commit(this, "FadeIn", 16, 500, finished: (action, b) =>
                    {
                        _animationStarted = false;
                        // Clearing the text after the panel is hidden raises TextChanged, so
                        // SearchDealer runs with an empty string.
                        SearchEntry.Text = string.Empty;
                    });
                });
            }
        }

        /// <summary>
        /// The first 70% (350 ms) slides the grid from its current offset to 0, then the last 150
        /// ms fades the backdrop alpha from 0 to 0.8. IsBusy stays true until the run finishes.
        /// </summary>
        private void ViewModel_OpenSearchEvent(object sender, EventArgs e)
        {
            if (!_animationStarted)
            {
                _animationStarted = true;
                (ViewModel as MainPageViewModel).IsSearchOpen = true;
                IsBusy = true;

                var storyboard = new Animation();
                var sb = new Animation(d => SearchGrid.TranslationY = d, SearchGrid.TranslationY, 0, Easing.CubicOut);
                var fadeIn = new Animation(a => SearchGrid.BackgroundColor = Color.FromHsla(0, 0, 0, a), 0, 0.8, Easing.CubicOut);
                storyboard.Add(0, 0.7, sb);
                storyboard.Add(0.7, 1, fadeIn);

                Device.BeginInvokeOnMainThread(() =>
                {
                    storyboard.Commit(this, "FadeIn", 16, 500, finished: (action, b) =>
                    {
                        IsBusy = false;
                        _animationStarted = false;
                    });
                });
            }
        }

        private async void CreateView()
        {
            Position mapPosition = new Position(ModuleConstants.TouringLat, ModuleConstants.TouringLon);
            int zoom = 10;
            // The span equals one tile width at this zoom: 360 / 2^10 = 0.3515625 degrees for both
            // latitude and longitude.
            double latlongdeg = 360 / Math.Pow(2, zoom);
            MapSpan mapCenter = new MapSpan(mapPosition, latlongdeg, latlongdeg);
            _mapView = new TKCustomMap(mapCenter);
            // These binding paths resolve against BindingContext, so the view model can drive the
            // map region, functions and user display.
            _mapView.SetBinding(TKCustomMap.MapCenterProperty, "MapCenter");
            _mapView.SetBinding(TKCustomMap.MapRegionProperty, "MapRegion");
            _mapView.SetBinding(TKCustomMap.MapFunctionsProperty, "MapFunctions");
            _mapView.SetBinding(TKCustomMap.IsShowingUserProperty, "IsShowingUser");
            _mapView.IsRegionChangeAnimated = true;
            _mapView.IsShowingUser = (ViewModel as MainPageViewModel).ShowUserLocation;
            _mapView.HorizontalOptions = LayoutOptions.FillAndExpand;
            _mapView.VerticalOptions = LayoutOptions.FillAndExpand;

            Device.BeginInvokeOnMainThread(() =>
            {
                MapGrid.Children.Add(_mapView);
            });

            // A pin tap goes through the same selection path as code-driven selection in
            // CreatePins.
            _mapView.PinSelectedCommand = new Command<TKCustomMapPin>(pin => { Map_PinSelected(pin); });
            int tryNumberCounter = 0;
            var vm = ViewModel as MainPageViewModel;
            // The favorite path targets a 200 m radius around the favorite dealer and returns
            // early, so the default-region branch below never runs.
            if(vm != null && vm._hasFavoriteDealer)
            {
                var fav = vm._favoriteDealer;

                if (fav != null)
                {
                    Position mapCenterFav = new Position(fav.Location.Latitude, fav.Location.Longitude);
                    var favZoom = new Distance(200);
                    mapCenter = MapSpan.FromCenterAndRadius(mapCenterFav, favZoom);
                    tryNumberCounter = 0;
                    // The move is posted again every 500 ms until the map reports a region with a
                    // 200 m radius, or until five tries (about 2.5 s) are spent. Pins are built
                    // either way.
                    while ((_mapView.MapRegion == null || _mapView.MapRegion.Radius != favZoom) && tryNumberCounter < 5)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            _mapView.MoveToMapRegion(mapCenter, false);
                        });
                        await Task.Delay(500);
                        tryNumberCounter++;
                    }

                    _mapLoaded = true;
                    CreatePins();
                    return;
                }
            }

            // If dealers are already loaded, pins are built now, and this flag keeps them from
            // being built a second time after the region loop.
            bool isPinAlreadyLoading = false;
            if (vm.Dealers != null && vm.Dealers.Count > 0)
            {
                isPinAlreadyLoading = true;
                CreatePins();
            }

                tryNumberCounter = 0;
            // This is the same retry as the favorite path, but it checks LatitudeDegrees against
            // the 0.3515625-degree span.
            while ((_mapView.MapRegion == null || _mapView.MapRegion.LatitudeDegrees != latlongdeg) && tryNumberCounter < 5)
            {

                Device.BeginInvokeOnMainThread(() =>
                {
                    _mapView.MoveToMapRegion(mapCenter, false);
                });
                await Task.Delay(500);
                tryNumberCounter++;
            }

            _mapLoaded = true;

            if(!isPinAlreadyLoading)
            {
                CreatePins();
            }
        }
        
        /// <summary>
        /// If either download fails, the method returns without touching the map. A field left null
        /// is fetched again on the next call, while one that already succeeded stays cached.
        /// </summary>
        private async void CreatePins()
        {
            var viewModel = ViewModel as MainPageViewModel;
            
            var customPins = new List<TKCustomMapPin>();
            var wlsvm = ViewModel.ShellViewModel as IWhiteLabelSettings;
            var converter = new WhiteLabelImageToImageSourceConverter();

            try
            {
                if (_pinArray == null)
                {
                    using (var client = new HttpClient())
                    {
                        // The URL comes from the white-label dealership settings, passed through
                        // ImageHelper.GetRightSizeImageUrl.
                        _pinArray = await client.GetByteArrayAsync(ImageHelper.GetRightSizeImageUrl(wlsvm.WhiteLabelSettings.dealership.pinIcon));
                    }
                }

                if (_favPinArray == null)
                {
                    using (var client = new HttpClient())
                    {
                        _favPinArray = await client.GetByteArrayAsync(ImageHelper.GetRightSizeImageUrl(wlsvm.WhiteLabelSettings.dealership.favoriteDealerPinIcon));
                    }
                }
            }
            catch (Exception)
            {
                return;
            }
            

            Position favDealerPos = default(Position);
            customPins = new List<TKCustomMapPin>();
            TKCustomMapPin pinToMove = null;
            // A null Dealers list yields no pins, and the map still gets an empty collection
            // below.
            foreach (var dealer in viewModel.Dealers ?? new List<Dealer>())
            {
                ImageSource markerImageSourceSelected = null;
                
                if(dealer.isFavoriteDealer)
                {
                    // The factory opens a new MemoryStream over the shared cached bytes each time
                    // the image is read.
                    markerImageSourceSelected = ImageSource.FromStream(() => new MemoryStream(_favPinArray));
                    favDealerPos = new Position(dealer.Location.Latitude, dealer.Location.Longitude);
                }
                else
                {
                    markerImageSourceSelected = ImageSource.FromStream(() => new MemoryStream(_pinArray));
                }
                
                var pin = new TKCustomMapPin
                {
                    Position = new Position(dealer.Location.Latitude, dealer.Location.Longitude),
                    Image = markerImageSourceSelected,
                    ID = dealer.DealerId.ToString(),
                    Anchor = new Point(0.5, 1)
                };
                // When several dealers are flagged favorite, the last one in the list sets both
                // pinToMove and favDealerPos.
                if (dealer.isFavoriteDealer)
                {
                    pinToMove = pin;
                }
                customPins.Add(pin);
            }
            // Replacing the whole collection swaps out every earlier pin instead of adding to it.
            _mapView.CustomPins = new System.Collections.ObjectModel.ObservableCollection<TKCustomMapPin>(customPins);

            // The map centers on the favorite dealer and selects its pin as if tapped, which opens
            // the summary.
            if(pinToMove != null)
            {
                Distance zoom = new Distance(200);
                MapSpan mapCenter = MapSpan.FromCenterAndRadius(favDealerPos, zoom); 
                Device.BeginInvokeOnMainThread(() =>
                {
                    _mapView.MoveToMapRegion(mapCenter, false);
                });
                Map_PinSelected(pinToMove);
            }
        }

        private void Map_PinSelected(TKCustomMapPin pinSelected)
        {
            // Clearing SelectedPin lets the same pin be tapped again.
            _mapView.SelectedPin = null;
            var vm = ViewModel as MainPageViewModel;
            if (vm != null)
            {
                // Pin IDs come from DealerId.ToString() in CreatePins, so the lookup compares
                // strings. An ID with no match leaves SelectedDealer null and stops here.
                vm.SelectedDealer = vm.Dealers.FirstOrDefault(x => x.DealerId.ToString() == pinSelected.ID);
                if (vm.SelectedDealer == null)
                    return;
                vm.SelectedAddressDealer = vm.SelectedDealer.PostalCode + " " + vm.SelectedDealer.City;
                OpenDealerResume();
            }
        }

        private void OpenDealerResume()
        {
            var vm = ViewModel as MainPageViewModel;

            //zoom in
            Position pos = new Position(vm.SelectedDealer.Location.Latitude, vm.SelectedDealer.Location.Longitude);
            // Zooms with animation to a 200 m radius around the selected dealer before the summary
            // slides in.
            _mapView.MoveToMapRegion(MapSpan.FromCenterAndRadius(pos, new Distance(200)), true);

            //animazion
            var storyboard = new Animation();
            // Slides the summary from wherever it sits to offset 0 over 500 ms.
            var out1 = new Animation(d => DealerResumeGrid.TranslationY = d, DealerResumeGrid.TranslationY, 0, Easing.CubicOut);
            storyboard.Add(0, 1, out1);

            Device.BeginInvokeOnMainThread(() =>
            {
                storyboard.Commit(DealerResumeGrid, "FadeIn", 16, 500, finished: (action, b) =>
                {

                });
            });
        }

        private void ViewModel_CloseDealerResumeEvent(object sender, EventArgs e)
        {
            var storyboard = new Animation();
            // Pushes the summary down by its HeightRequest from the resting offset 0, which moves
            // it off screen by its own requested height.
            var out1 = new Animation(d => DealerResumeGrid.TranslationY = d, DealerResumeGrid.TranslationY, DealerResumeGrid.HeightRequest, Easing.CubicOut);
            storyboard.Add(0, 1, out1);

            Device.BeginInvokeOnMainThread(() =>
            {
                storyboard.Commit(DealerResumeGrid, "FadeIn", 16, 500, finished: (action, b) =>
                {

                });
            });
        }
    }
}
