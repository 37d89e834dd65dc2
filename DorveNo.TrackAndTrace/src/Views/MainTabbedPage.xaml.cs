/*
 * Shows the status of a tracked incident: the constructor subscribes to view model events, and
 * each handler animates part of the page. Handlers slide the status and arrival-time banners, open
 * or close two popups, or draw a map with a patrol pin and an incident pin. The map is built on
 * the first map request and reused after that, and pin images are cached in fields once loaded.
 * Both popup handlers share the _animationStarted guard, so a request made while either popup is
 * animating is dropped.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;
using System.Collections.Generic;
using TK.CustomMap;
using MobileFabric.Infrastructure.Classes;
using MobileFabric.Infrastructure.Interfaces;
using DorveNo.Common.CustomControls;
using DorveNo.TrackAndTrace.ViewModels;
using DorveNo.Common.Interfaces;
using DorveNo.Common.Helpers;
using DorveNo.Common.Converters;
using DorveNo.Common.Services;
using System.Threading.Tasks;
using System.Net.Http;
using System.Collections.ObjectModel;

namespace DorveNo.TrackAndTrace.Views
{
    [Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class MainTabbedPage : GenericPage, IView
    {
        bool _isDragging;
        bool _animationStarted;
        double _initialTTEventsHeight;
        double _initialMapTranslationY;
        double _initialSliderHeight;
        /// <summary>
        /// Region computed from the incident and patrol positions on every map request; it seeds a
        /// newly built map and is the target that the region loop moves towards.
        /// </summary>
        MapSpan _initMapSpan;
        /// <summary>
        /// True only between building the map and the first region check, because a fresh map
        /// already starts on _initMapSpan.
        /// </summary>
        bool _isInit;

        /// <summary>
        /// Pin images are kept across map requests so each icon is loaded once per page instance.
        /// </summary>
        ImageSource _pinPatrol;
        ImageSource _pinUser;

        public IViewModel ViewModel
        {
            get { return (IViewModel)BindingContext; }
            set { BindingContext = value; }
        }

        public MainTabbedPage(MainPageViewModel viewModel)
        {
			NavigationPage.SetHasNavigationBar(this, false);

			InitializeComponent();
			// Reports this page to the analytics service under the screen name Status.
			DependencyService.Get<IGoogleAnalyticsService>().RegisterScreen("Status", typeof(MainTabbedPage).AssemblyQualifiedName);
            this.ViewModel = viewModel;

            viewModel.ShowMapRequested += this.viewModel_ShowMapRequested;
            viewModel.ShowAddMediaPopUpExecuted += ViewModel_ShowAddMediaPopUpExecuted;
            viewModel.ShowPreviewPopUpExecuted += ViewModel_ShowPreviewPopUpExecuted;
            viewModel.ShowArrivalTimeExecuted += ViewModel_ShowArrivalTimeExecuted;
            viewModel.ShowStatusExecuted += ViewModel_ShowStatusExecuted;

            // Try to fix pin animation on new iphone X
            if (Device.OS == TargetPlatform.iOS && DependencyService.Get<IDisplay>().isIPhoneX)
            {
                // Uses the white-label track-and-trace background colour, given as a hex string,
                // and keeps 20 units of bottom padding clear.
                BackgroundColor = Color.FromHex(((viewModel.ShellViewModel as IWhiteLabelSettings).WhiteLabelSettings.trackAndTrace.backgroundColor));
                Padding = new Thickness(0, 0, 0, 20);
            }
        }

        /// <summary>
        /// The view model passes the desired state as a bool in sender; any other sender is
        /// ignored.
        /// </summary>
        void ViewModel_ShowStatusExecuted(object sender, EventArgs e)
        {
            if(sender is bool)
            {
                // The sign of TranslationY gives the current state. A negative offset means hidden
                // above, so true slides the banner down, for example from -200 to 35; false hides
                // it only when the offset is above zero. An offset of exactly 0 matches neither
                // branch.
                if((bool)sender && statusMessage.TranslationY < 0)
                {
                    statusMessage.TranslateTo(statusMessage.X, 35, 500, Easing.CubicInOut);
                    (ViewModel as MainPageViewModel).IsStatusShown = true;
                }
                else if(!(bool)sender && statusMessage.TranslationY > 0)
                {
                    statusMessage.TranslateTo(statusMessage.X, -200, 500, Easing.CubicInOut);
					(ViewModel as MainPageViewModel).IsStatusShown = false;
				}
			}
        }

		/// <summary>
		/// Uses the same bool-in-sender protocol as the status banner; the arrival-time button
		/// fades out while the message is shown and fades back when it is hidden.
		/// </summary>
		void ViewModel_ShowArrivalTimeExecuted(object sender, EventArgs e)
        {
			if(sender is bool)
            {
				if ((bool)sender && arrivalTimeMessage.TranslationY < 0)
				{
					Task.WhenAll(
						arrivalTimeMessage.TranslateTo(arrivalTimeMessage.X, 35, 500, Easing.CubicInOut),
						arrivalTimeButton.FadeTo(0, 500));

					arrivalTimeButton.IsVisible = false;
					(ViewModel as MainPageViewModel).IsArrivalTimeShown = true;
				}
				else if (!(bool)sender && arrivalTimeMessage.TranslationY > 0)
				{
					Task.WhenAll(
						arrivalTimeMessage.TranslateTo(arrivalTimeMessage.X, -200, 500, Easing.CubicInOut),
						arrivalTimeButton.FadeTo(1, 500));

					arrivalTimeButton.IsVisible = true;
					(ViewModel as MainPageViewModel).IsArrivalTimeShown = false;
				}
			}
        }

        /// <summary>
        /// Clearing SelectedItem raises ItemSelected again with no selection, and the null check
        /// stops that second call from doing anything more.
        /// </summary>
        void List_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e == null) return;
            var list = ((ListView)sender);
            if (list.SelectedItem != null)
            {
                list.SelectedItem = null;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            // Tells the view model to stop its timer; OnAppearing does not turn it back on.
            base.OnDisappearing();
            (ViewModel as MainPageViewModel).IsTimerRunning = false;
        }

        /// <summary>
        /// Builds the map on _initMapSpan, so that span must be set first. It binds centre, region,
        /// functions and the user-location flag to same-named view model properties through the
        /// inherited BindingContext.
        /// </summary>
        private void CreateView()
        {
            _mapView = new TKCustomMap(_initMapSpan);
            _mapView.SetBinding(TKCustomMap.MapCenterProperty, new Binding("MapCenter"));
            _mapView.SetBinding(TKCustomMap.MapRegionProperty, new Binding("MapRegion"));
            _mapView.SetBinding(TKCustomMap.MapFunctionsProperty, new Binding("MapFunctions"));
            _mapView.SetBinding(TKCustomMap.IsShowingUserProperty, new Binding("IsShowingUser"));
            _mapView.IsRegionChangeAnimated = true;
            _mapView.IsShowingUser = false;
            _mapView.HorizontalOptions = LayoutOptions.FillAndExpand;
            _mapView.VerticalOptions = LayoutOptions.FillAndExpand;
            _baseLayout.Children.Add(_mapView);
        }

        TKCustomMapPin pinTouring;
        TKCustomMapPin pin;
        List<TKCustomMapPin> list;

        TKCustomMap _mapView;
        /// <summary>
        /// Frames both positions by centring on MapCenter with a radius of 1.5 times their
        /// distance. It then rebuilds both pins and nudges the map towards that region.
        /// </summary>
        private async void viewModel_ShowMapRequested(object sender, EventArgs e)
        {
            var location = (ViewModel as MainPageViewModel).SinisterLocation;
            var zoomLocation = (ViewModel as MainPageViewModel).MapCenter;
            var patrolLocation = (ViewModel as MainPageViewModel).PatrolPosition;

            // Example: if CalculateDistance returns 2000, the radius becomes 3000, which the
            // Distance constructor reads as metres.
            var distance = GeoHelper.CalculateDistance(location.Latitude, location.Longitude, patrolLocation.Latitude, patrolLocation.Longitude) * 1.5;

            var zoomDistance = new Distance(distance);
            _initMapSpan = MapSpan.FromCenterAndRadius(zoomLocation, zoomDistance);

            if (_baseLayout.Children.Count == 0)
            {
                CreateView();
                _isInit = true;
            }
            var wlsvm = ViewModel.ShellViewModel as IWhiteLabelSettings;
            var imgConverter = new WhiteLabelImageToImageSourceConverter();

            // On iOS the pin icons load straight from their x1 URLs; other platforms first
            // download the bytes from ImageHelper.GetRightSizeImageUrl.
            if (Device.OS == TargetPlatform.iOS)
            {
                if (_pinPatrol == null)
                {
                    _pinPatrol = ImageSource.FromUri(new Uri(wlsvm.WhiteLabelSettings.trackAndTrace.patrolIcon.x1));
                }
                // Anchor (0.5, 1) puts the bottom centre of the icon on the position, so the pin's
                // tip marks the coordinate.
                pinTouring = new TKCustomMapPin
                {
                    Image = _pinPatrol,
                    Anchor = new Point(0.5, 1),
                    Position = patrolLocation,
                    ShowCallout = false,
                    IsDraggable = false,
                    IsVisible = true
                };
                if (_pinUser == null)
                {
                    _pinUser = ImageSource.FromUri(new Uri(wlsvm.WhiteLabelSettings.trackAndTrace.pinIcon.x1));
                }
                pin = new TKCustomMapPin
                {
                    Image = _pinUser,
                    Anchor = new Point(0.5, 1),
                    Position = location,
                    ShowCallout = false,
                    IsDraggable = false,
                    IsVisible = true
                };
            }
            else
            {
                // On other platforms the icon bytes are downloaded up front; a failed download
                // leaves the icon unset, so it is fetched again on the next request.
                if (_pinPatrol == null)
                {
                    using (HttpClient client = new HttpClient())
                    {
                        try
                        {
                            byte[] fileArray = await client.GetByteArrayAsync(ImageHelper.GetRightSizeImageUrl(wlsvm.WhiteLabelSettings.trackAndTrace.patrolIcon));
                            // The lambda opens a new MemoryStream over the same byte array each
                            // time the image is loaded, so the cached source can be reused across
                            // map requests.
                            _pinPatrol = ImageSource.FromStream(() => new System.IO.MemoryStream(fileArray));
                        }
                        catch (Exception)
                        {
                            // The pin is shown without its custom icon this time.
                        }
                    }                 
                }
                pinTouring = new TKCustomMapPin
                {
                    Image = _pinPatrol,
                    Anchor = new Point(0.5, 1),
                    Position = patrolLocation,
                    ShowCallout = false,
                    IsDraggable = false,
                    IsVisible = true,
                    Title = "Patrol"
                };
                if (_pinUser == null)
                {
                    using (HttpClient client = new HttpClient())
                    {
                        try
                        {
                            byte[] fileArray = await client.GetByteArrayAsync(ImageHelper.GetRightSizeImageUrl(wlsvm.WhiteLabelSettings.trackAndTrace.pinIcon));
                            _pinUser = ImageSource.FromStream(() => new System.IO.MemoryStream(fileArray));
                        }
                        catch (Exception)
                        {
                            // The pin is shown without its custom icon this time.
                        }
                    }
                }
                pin = new TKCustomMapPin
                {
                    Image = _pinUser,
                    Anchor = new Point(0.5, 1),
                    Position = location,
                    ShowCallout = false,
                    IsDraggable = false,
                    IsVisible = true
                };
            }

            // The collection is replaced rather than edited, so pins from the previous request are
            // dropped; the patrol pin comes first.
            list = new List<TKCustomMapPin>();
            list.Add(pinTouring);
            list.Add(pin);
            _mapView.CustomPins = new ObservableCollection<TKCustomMapPin>(list);

            // A freshly built map already shows _initMapSpan, so the region is assigned only on
            // later requests, and the flag is cleared for the next call.
            if (!_isInit)
            {
                _mapView.MapRegion = _initMapSpan;
            }
            else
            {
                _isInit = false;
            }

            // IsSameZone is checked before the counter, and nbLoop++ < 10 lets through values 0 to
            // 9. At most ten moves are posted, each followed by a 500 ms wait, about five seconds
            // in all.
            int nbLoop = 0;
            while (!GeoHelper.IsSameZone(_initMapSpan, _mapView.MapRegion) && nbLoop++ < 10)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // The move is posted to the main thread and not animated, so each retry jumps
                    // straight to the target region.
                    _mapView.MoveToMapRegion(_initMapSpan, false);
                });

                await Task.Delay(500);
            }
        }

        protected override bool OnBackButtonPressed()
        {
            ((MainPageViewModel)ViewModel).BackExecute();
            // Returning true consumes the back press, leaving the outcome to BackExecute.
            return true;
        }

        /// <summary>
        /// Opening sets ShowPicturePopUp first, then fades mainGrid to 0.6 while sliding the popup
        /// to offset 0. Closing slides the popup 1080 units down and fades mainGrid to 0, clearing
        /// ShowPicturePopUp only after both animations finish.
        /// </summary>
        async void ViewModel_ShowAddMediaPopUpExecuted(object sender, EventArgs e)
        {
            if (_animationStarted == false)
            {
                // The guard is set before any await, so a second event raised mid-animation finds
                // it true and returns.
                _animationStarted = true;
                if (((MainPageViewModel)ViewModel).ShowPicturePopUp == false)
                {
                    ((MainPageViewModel)ViewModel).ShowPicturePopUp = true;
                    await Task.WhenAll(
                        mainGrid.FadeTo(0.6, 500, Easing.CubicOut),
                        AddMediaPopup.TranslateTo(0, 0, 500, Easing.CubicOut));
                    _animationStarted = false;
                }
                else
                {
                    await Task.WhenAll(
                        AddMediaPopup.TranslateTo(0, 1080, 500, Easing.CubicOut),
                        mainGrid.FadeTo(0, 500, Easing.CubicOut));
                    _animationStarted = false;
                    ((MainPageViewModel)ViewModel).ShowPicturePopUp = false;
                }
            }
        }

        /// <summary>
        /// Each direction runs one parent Animation whose two children span the whole 0 to 1 range,
        /// so fade and slide run together for 500 ms. The view model flag and the guard change only
        /// in the finished callback.
        /// </summary>
        void ViewModel_ShowPreviewPopUpExecuted(object sender, EventArgs e)
        {
            if (_animationStarted == false)
            {
                _animationStarted = true;

                if (((MainPageViewModel)ViewModel).ShowPopupPreview == false)
                {
                    // The grid is made visible before the animation so the slide-in can be seen;
                    // closing hides it again only after the slide-out ends.
                    popupPreviewHDMainGrid.IsVisible = true;
                    Animation storyboard = new Animation();

                    Animation fadeInAnimation = new Animation(d => popupPreviewHD.Opacity = d, popupPreviewHD.Opacity, 0.6, Easing.CubicOut);
					Animation bounceAnimation = new Animation(d => popupPreviewHDGrid.TranslationY = d, 1080, 0, Easing.CubicOut);

					storyboard.Add(0, 1, fadeInAnimation);
					storyboard.Add(0, 1, bounceAnimation);
                    
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        storyboard.Commit(popupPreviewHDMainGrid, "FadeIn", length: 500, finished: (double action, bool b) =>
                                          {
                                              ((MainPageViewModel)ViewModel).ShowPopupPreview = true;
                                              _animationStarted = false;
                                          });
                    });
                }
                else
                {
                    Animation storyboard = new Animation();

					Animation fadeInAnimation = new Animation(d => popupPreviewHD.Opacity = d, popupPreviewHD.Opacity, 0, Easing.CubicIn);
					Animation bounceAnimation = new Animation(d => popupPreviewHDGrid.TranslationY = d, 0, 1080, Easing.CubicOut);

                    storyboard.Add(0, 1, fadeInAnimation);
                    storyboard.Add(0, 1, bounceAnimation);
                    
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        storyboard.Commit(popupPreviewHDMainGrid, "FadeOut", length: 500, finished: (double action, bool b) =>
                                          {
                                              _animationStarted = false;
                                              ((MainPageViewModel)ViewModel).ShowPopupPreview = false;
                                              popupPreviewHDMainGrid.IsVisible = false;
                                          });
                    });
                }
            }
        }
    }
}
