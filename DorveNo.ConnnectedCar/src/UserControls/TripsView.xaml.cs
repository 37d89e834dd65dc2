/*
 * Hosts the trips list and clears each selection right after it is made. Each time a trip row
 * appears, it tells the main view model so that the view model can decide whether more trips must
 * be added. The first time a trip row appears, it also subscribes to the view model's scroll
 * event, whose handler scrolls the list to the trip passed as sender. BindingContext must be a
 * MainViewModel by then, or the casts throw.
 */
using DorveNo.DataTransferObjects.DTO.Synevel;
using DorveNo.DataTransferObjects.DTO.Synevel.DtoApp;
using DorveNo.ConnnectedCar.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DorveNo.DataTransferObjects.DTO;
using DorveNo.ConnnectedCar;

namespace DorveNo.ConnnectedCar.UserControls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TripsView : ContentView
    {
        /// <summary>
        /// ItemAppearing fires for every row shown, so this flag keeps the ScrollEvent subscription
        /// to one per view.
        /// </summary>
        private bool _hasSubscribed = false;
        public TripsView()
		{
			InitializeComponent();
            myTrips.ItemSelected += MyTrips_ItemSelected;
            myTrips.ItemAppearing += MyTrips_ItemAppearing;
        }

        void ScrollToEnd(object sender, EventArgs e)
        {
            // The sender here is the trip to scroll to, not the object raising the event.
            TripSummaryData parameter = (TripSummaryData)sender;
            // The false argument scrolls without animation.
            this.myTrips.ScrollTo(parameter, ScrollToPosition.End, false);
        }


        void MyTrips_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            TripSummaryData trip = e.Item as TripSummaryData;
            if (trip!=null)
            {
                ((MainViewModel)this.BindingContext).IsAddingTripsNeeded(trip);
                if (!_hasSubscribed)
                {
                    _hasSubscribed = true;
                    ((MainViewModel)this.BindingContext).ScrollEvent += ScrollToEnd;
                }
            }
        }
        void MyTrips_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e == null)
                return;

            if (((ListView)sender).SelectedItem != null)
            {
                ((ListView)sender).SelectedItem = null;
            }

        }

        

    }
}
