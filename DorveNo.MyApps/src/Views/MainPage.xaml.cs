/*
 * Shows the apps page bound to MainPageViewModel. The constructor hides the navigation bar,
 * registers the screen with analytics, sets the view model as binding context before the XAML
 * loads, and adds top and bottom padding on iPhone X. When the page appears, CurrentSizeApp is
 * sized to the share of the three fixed apps that are installed.
 */
using MobileFabric.Infrastructure.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DorveNo.MyApps.ViewModels;
using DorveNo.Common.Services;


namespace DorveNo.MyApps.Views
{
    public partial class MainPage : ContentPage, IView
    {
        #region Constructor(s)

        /// <summary>
        /// Creates a new instance of the <see cref="MainPage"/>
        /// </summary>
        public MainPage(MainPageViewModel viewModel)
        {
            NavigationPage.SetHasNavigationBar(this, false);

            DependencyService.Get<DorveNo.Common.Services.IGoogleAnalyticsService>().RegisterScreen("Touring Apps", typeof(MainPage).AssemblyQualifiedName); ;

            // Sets the DataContext
            ViewModel = viewModel;

            InitializeComponent();

            // Adapte le Visuel pour ce device
            if (Device.RuntimePlatform == Device.iOS && DependencyService.Get<IDisplay>().isIPhoneX == true)
                Padding = new Thickness(0, 32, 0, 20);
        }
        #endregion
        #region IView Members
        /// <summary>
        /// Gets/Sets the ViewModel for this view.
        /// </summary>
        public IViewModel ViewModel
        {
            get { return (IViewModel)this.BindingContext; }
            set { this.BindingContext = value; }
        }

        #endregion

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The width is count / 3 of the grid's width, so with two apps installed and a grid
            // 300 wide, the bar gets 200.
            CurrentSizeApp.WidthRequest = (this.ViewModel as MainPageViewModel).NbAppInstalled / 3 * TotalGrid.Width;
        }
    }
}
