/*
 * Hosts the landing carousel screen. It logs the screen to analytics, hides the navigation bar,
 * builds the XAML layout and binds the given view model. Selecting an item in the list pushes that
 * item into the view model's SelectedCarouselItem. The page also subscribes to the view model's
 * VideoStopped event with a handler that does nothing.
 */
using DorveNo.Onboarding.ViewModels;
using MobileFabric.Infrastructure.Interfaces;
using MobileFabric.UI.CustomControls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DorveNo.Common.Services;
using FFImageLoading.Forms;
using System;

namespace DorveNo.Onboarding.Views
{
    /// <summary>
    /// CarouselPage class, definition of the CarouselPage perspective
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Skip)]
    public partial class CarouselPage : ContentPage, IView
    {
        #region IViewImplementation

        /// <summary>
        /// Gets or sets View Model 
        /// </summary>
        /// <value>The view model.</value>
        public IViewModel ViewModel
        {
            get
            {
                return (IViewModel)BindingContext;
            }
            set
            {
                BindingContext = value;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CarouselPage"/> class.
        /// </summary>
        /// <param name="viewModel">View Model.</param>
        public CarouselPage(CarouselPageViewModel viewModel)
        {
            DependencyService.Get<IGoogleAnalyticsService>().RegisterScreen("Landing (1,2,3)", typeof(CarouselPage).AssemblyQualifiedName);

            NavigationPage.SetHasNavigationBar(this, false);

            InitializeComponent();

            // The view model is bound after InitializeComponent, so XAML bindings resolve only
            // once this assignment runs.
            ViewModel = viewModel;
            viewModel.VideoStopped += ViewModel_VideoStopped;
        }

		void ViewModel_VideoStopped(object sender, EventArgs e)
		{
            
        }

        /// <summary>
        /// If the binding context is not a CarouselPageViewModel, the first cast gives null and
        /// this line throws. A selected item of another type sets SelectedCarouselItem to null.
        /// </summary>
        void CarouselList_ItemSelected(Object sender, SelectedItemChangedEventArgs e)
        {
            (ViewModel as CarouselPageViewModel).SelectedCarouselItem = (e.SelectedItem as CarouselPageViewModel.CarouselItem);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        #endregion
    }
}
