/*
 * Hosts a custom map for picking a location, together with an address entry and a predictions list
 * driven by MainPageViewModel. The map is built once, on the first OnAppearing, and CreateView
 * keeps moving it to the stored span until its region matches. Center changes from the view model
 * move the map and, after short delays, ask the view model to resolve the address at the map
 * center. The doSearch flag gates MapView_PropertyChanged, so movement caused by code, entry focus
 * or a prediction choice does not start a reverse lookup. Timed tasks later set the flag back to
 * true.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using DorveNo.Common.CustomControls;
using DorveNo.Common.Helpers;
using DorveNo.Common.Services;
using DorveNo.Map.ViewModels;
using TK.CustomMap;
using MobileFabric.Infrastructure.Interfaces;
using TK.CustomMap.Api;

namespace DorveNo.Map.Views
{
	public partial class MapPopupView : GenericPage, IView
	{
		private CustomMapView _mapView;
		/// <summary>
		/// Gates address lookups on map property changes. Focus, selection and programmatic moves
		/// clear it; unfocus, OnAppearing and delayed tasks restore it.
		/// </summary>
		private bool doSearch;
		bool _animationStarted;
		private bool _firstPassage;
		private bool _isLoadingMap;
		/// <summary>
		/// Span used as the map's starting region. When the center moves, its latitude and
		/// longitude deltas are kept.
		/// </summary>
		private MapSpan _mapCenter;

		public IViewModel ViewModel
		{
			get { return (IViewModel)this.BindingContext; }
			set { this.BindingContext = value; }
		}

		public MapPopupView(MainPageViewModel viewModel) : base()
		{
			this.SetHasNavigationBar(false);
			DependencyService.Get<IGoogleAnalyticsService>().RegisterScreen("MapPopupView", typeof(MainPage).AssemblyQualifiedName);

			this.ViewModel = viewModel;
			this.InitializeComponent();

			this.entry.Unfocused += entry_Unfocused;
			this.entry.Focused += entry_Focused;
			this.predictions.ItemSelected += predictions_ItemSelected;
			// Makes the first OnAppearing build the map view.
			_firstPassage = true;
			viewModel.CenterChanged += viewModel_CenterChanged;
			viewModel.ProfileLoaded += ViewModel_ProfileLoaded;
			if (Device.OS == TargetPlatform.iOS && !DependencyService.Get<DorveNo.Common.Services.IDisplay>().isIPhoneX)
			{
				this.AskAssistanceLbl.TranslationY = 5;
			}
		}

		private void ViewModel_ProfileLoaded(object sender, EventArgs e)
		{
			AnimatePin();
		}

		async void AnimatePin()
		{
			// Waits 2 s, then springs the pin from its current offset to -17 over 1 s.
			await Task.Delay(2000);

			// Hitlekse animatie voor de pin
			var storyboard = new Animation();
			var linear = new Animation(d =>
			{
				PinCar.TranslationY = d;
			}, PinCar.TranslationY, -17, Easing.SpringOut);
			storyboard.Add(0, 1, linear);
			Device.BeginInvokeOnMainThread(() =>
			{
				storyboard.Commit(PinCar, "PinAnim", 16, 1000, null);
			});
		}

		void viewModel_CenterChanged(object sender, EventArgs e)
		{
			Position center;
			try
			{
				// The sender carries the new Position. If the cast fails, the handler returns
				// before touching the map or doSearch.
				center = (Position)sender;
				(ViewModel as MainPageViewModel).MapCenter = center;

				// Set global mapspan
				if (_mapCenter == null || _mapCenter.LatitudeDegrees == 0)
				{
					var ZOOM_LEVEL = 17;

					// At zoom 17 this is 360 / 131072, about 0.00275 degrees, used for both span
					// deltas.
					var bigRadius = 360 / Math.Pow(2, ZOOM_LEVEL);
					_mapCenter = new MapSpan(center, bigRadius, bigRadius);
				}
				else
				{
					_mapCenter = new MapSpan(center, _mapCenter.LatitudeDegrees, _mapCenter.LongitudeDegrees);
				}
			}
			catch (Exception)
			{
				return;
			}

			doSearch = false;

			try
			{
				if (_mapView != null)
				{
					Device.BeginInvokeOnMainThread(() =>
					{
						// Recenters the map on the new position with a 150 m radius and no
						// animation.
						_mapView.MoveToMapRegion(MapSpan.FromCenterAndRadius(center, new Xamarin.Forms.Maps.Distance(150)), false);
					});
				}
			}
			catch (Exception)
			{
			}

			Task.Run(async () =>
			{
				// Waits for the map to settle, then looks up the address at the map's reported
				// center. It waits another 350 ms before re-enabling searches, so property changes
				// from the move itself are skipped.
				await Task.Delay(200);
				if (_mapView != null)
				{
					(ViewModel as MainPageViewModel).GetAddressAndSetCenter(_mapView.MapCenter);
				}
				await Task.Delay(350);
				doSearch = true;
			});
		}

		void predictions_ItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			doSearch = false;
			(ViewModel as MainPageViewModel).PredictionSelected(e.SelectedItem as IPlaceResult);
		}

		void entry_Focused(object sender, FocusEventArgs e)
		{
			doSearch = false;
			(ViewModel as MainPageViewModel)._movingMap = false;
		}

		void entry_Unfocused(object sender, FocusEventArgs e)
		{
			(ViewModel as MainPageViewModel).IsShowingPredictions = false;
			(ViewModel as MainPageViewModel)._movingMap = true;
			doSearch = true;
		}

		async void CreateView()
		{
			var center = (ViewModel as MainPageViewModel).MapCenter;
			var ZOOM_LEVEL = 17;

			var bigRadius = 360 / Math.Pow(2, ZOOM_LEVEL);
			if (_mapCenter == null || _mapCenter.LatitudeDegrees != 0)
			{
				_mapCenter = new MapSpan(center, bigRadius, bigRadius);
			}

			// The map is created with the stored span, but it is added to the layout on the main
			// thread, so its region may not match yet.
			_mapView = new CustomMapView(_mapCenter);
			_isLoadingMap = true;

			_mapView.IsRegionChangeAnimated = true;

			_mapView.IsShowingUser = (ViewModel as MainPageViewModel).ShowUserLocation;

			_mapView.PropertyChanged += MapView_PropertyChanged;

			Device.BeginInvokeOnMainThread(() =>
			{
				_baseLayout.Children.Add(_mapView);
			});
			int tries = 0;
			// Makes up to 10 tries, 500 ms apart (about 5 s at most), moving the map to _mapCenter
			// until GeoHelper reports the same zone. _isLoadingMap stays true throughout.
			while (!GeoHelper.IsSameZone(_mapCenter, _mapView.MapRegion) &&
				   tries < 10)
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					if (_mapView != null)
					{
						_mapView.MoveToMapRegion(_mapCenter, false);
					}
				});

				await Task.Delay(500);
				tries++;
			}
			_isLoadingMap = false;
		}

		void _mapView_UserLocationChanged(object sender, TKGenericEventArgs<Position> e)
		{
			(ViewModel as MainPageViewModel).SetCurrentPositionExecute(e.Value);
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			(ViewModel as MainPageViewModel).NavigatedFrom();
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			if (_firstPassage)
			{
				CreateView();
				// On Android without Google Play Services, the address entry is hidden.
				if (Device.OS == TargetPlatform.Android && !DependencyService.Get<IMaps>().IsGooglePlayServicesAvailable())
				{
					EntryAddress.IsVisible = false;
				}
				_firstPassage = false;
			}

			if (_mapView != null)
			{
				// Read again on every appearance, so a changed location setting takes effect.
				_mapView.IsShowingUser = (ViewModel as MainPageViewModel).ShowUserLocation;
			}

			doSearch = true;
		}

		async void MapView_HideButtons(object sender, System.ComponentModel.PropertyChangingEventArgs e)
		{
			EntryAddress.IsVisible = false;
			await Task.Delay(200);
			EntryAddress.IsVisible = true;
		}

		async void MapView_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (doSearch)
			{
				// Cleared first, so property changes during the lookup and the 1.5 s pause that
				// follows start no further lookups.
				doSearch = false;

				if (_mapView.MapRegion != null)
				{
					(ViewModel as MainPageViewModel).GetAddressAndSetCenter(_mapView.MapRegion.Center);
				}

				await Task.Delay(1500);
				doSearch = true;
			}
		}
	}
}
