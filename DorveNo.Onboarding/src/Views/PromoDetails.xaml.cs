/*
 * Shows the promo details page, which is registered with analytics as "SubscribePhoneNumber", has
 * its navigation bar hidden and has its view model bound before the XAML loads. On iOS devices the
 * display service reports as iPhone X, it then adds 32 units of top padding and 20 of bottom
 * padding.
 */
using MobileFabric.Infrastructure.Interfaces;
using Xamarin.Forms;
using DorveNo.Onboarding.ViewModels;
using DorveNo.Common.Services;
using MobileFabric.UI.CustomControls;

namespace DorveNo.Onboarding.Views
{
    public partial class PromoDetails : ContentPageExtended, IView
    {        

        public IViewModel ViewModel { get => (IViewModel)BindingContext; set => BindingContext = value; }

        public PromoDetails(PromoDetailsViewModel viewModel)
        {
            DependencyService.Get<IGoogleAnalyticsService>().RegisterScreen("SubscribePhoneNumber", typeof(PromoDetails).AssemblyQualifiedName);
            NavigationPage.SetHasNavigationBar(this, false);
            ViewModel = viewModel;
            InitializeComponent();

            // Only iOS consults the display service; other platforms keep the padding from the
            // XAML.
            if (Device.OS == TargetPlatform.iOS)
            {
                if (DependencyService.Get<IDisplay>().isIPhoneX)
                {
                    BackgroundColor = BackgroundColor;
                    Padding = new Thickness(0, 32, 0, 20);
                }
            }
        }
    }    
}
