/*
 * Code-behind for an onboarding page bound to a RegisterCredentialsViewModel. Its constructor
 * reports the screen to the analytics service, hides the navigation bar, sets the view model as
 * binding context, loads the XAML, and on an iPhone X pads the content.
 */
using MobileFabric.Infrastructure.Interfaces;
using MobileFabric.UI.CustomControls;
using DorveNo.Common.Services;
using DorveNo.Onboarding.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveNo.Onboarding.Views
{
    ///<summary>
    ///RegisterCredentialsPage component.
    ///</summary>
    public partial class RegisterCredentialsPage : ContentPageExtended, IView
    {
        public IViewModel ViewModel
        {
            // The cast throws if BindingContext has been replaced by an object that is not an
            // IViewModel.
            get { return (IViewModel)this.BindingContext; }
            set { this.BindingContext = value; }
        }


        public RegisterCredentialsPage(RegisterCredentialsViewModel viewModel)
        {
            DependencyService.Get<IGoogleAnalyticsService>().RegisterScreen(
                "RegisterCredentials", typeof(RegisterCredentialsPage).AssemblyQualifiedName
                                                                           );
            //Assign default behaviour of NavigationPage
            NavigationPage.SetHasNavigationBar(this, false);

            // Assign ViewModel
            ViewModel = viewModel;
            // This runs after the view model is assigned, so bindings declared in the XAML resolve
            // against it from the start.
            InitializeComponent();

            if (Device.RuntimePlatform == Device.iOS)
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
