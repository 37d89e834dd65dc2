/*
 * Code-behind for the call page: it receives its view model by injection, hides the navigation
 * bar, registers the screen with the analytics service as Contacts, loads the XAML, then makes the
 * view model its binding context. On iOS, when the display reports an iPhone X, padding adds 32 at
 * the top and 20 at the bottom.
 */
using DorveNo.Call.ViewModels;
using DorveNo.Common.Classes;
using DorveNo.Common.Services;
using MobileFabric.Infrastructure.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace DorveNo.Call.Views
{
    public partial class MainPage : ContentPage, IView
    {

        public IViewModel ViewModel
        {
            get
            {
                return (IViewModel)this.BindingContext;
            }
            set
            {
                this.BindingContext = value;
            }
        }

        public MainPage(MainPageViewModel viewModel)
        {
            NavigationPage.SetHasNavigationBar(this, false);

            DependencyService.Get<IGoogleAnalyticsService>().RegisterScreen("Contacts", typeof(MainPage).AssemblyQualifiedName);

            InitializeComponent();

            this.ViewModel = viewModel;

            if (Xamarin.Forms.Device.OS == TargetPlatform.iOS)
                if (DependencyService.Get<IDisplay>().isIPhoneX)
                    this.Padding = new Thickness(0, 32, 0, 20);
        }

    }
}
