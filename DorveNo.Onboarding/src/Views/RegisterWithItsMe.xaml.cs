/*
 * Shows the itsme registration page with no navigation bar, registered with analytics under
 * "RegisterWithItsMe" and bound to its view model before the XAML loads. When the display service
 * reports an iPhone X on iOS, it adds 32 units of top padding and 20 of bottom padding to the
 * page.
 */
using MobileFabric.Infrastructure.Interfaces;
using MobileFabric.UI.CustomControls;
using DorveNo.Common.Services;
using DorveNo.Onboarding.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveNo.Onboarding.Views
{
    public partial class RegisterWithItsMe : ContentPageExtended, IView
    {
        public IViewModel ViewModel { get => (IViewModel)BindingContext; set => BindingContext = value; }

        public RegisterWithItsMe(RegisterWithItsMeViewModel viewModel)
        {
            DependencyService.Get<IGoogleAnalyticsService>().RegisterScreen("RegisterWithItsMe", typeof(RegisterWithItsMe).AssemblyQualifiedName);
            NavigationPage.SetHasNavigationBar(this, false);
            ViewModel = viewModel;
            InitializeComponent();

            // On other platforms, and on iOS devices not flagged as iPhone X, the padding from the
            // XAML stays unchanged.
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
