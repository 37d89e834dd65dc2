/*
 * Shows a full-screen update page with no navigation bar, bound to its view model and registered
 * with analytics, which the back button cannot leave.
 */
using MobileFabric.Infrastructure.Interfaces;
using MobileFabric.UI.CustomControls;
using DorveNo.Common.Services;
using DorveNo.Onboarding.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveNo.Onboarding.Views
{
    public partial class MandatoryUpdate : ContentPage, IView
    {
        public IViewModel ViewModel { get => (IViewModel)BindingContext; set => BindingContext = value; }

        public MandatoryUpdate(MandatoryUpdateViewModel viewModel)
        {
            NavigationPage.SetHasNavigationBar(this, false);
            DependencyService.Get<IGoogleAnalyticsService>().RegisterScreen("Mandatory Update page", typeof(MandatoryUpdate).AssemblyQualifiedName);
            NavigationPage.SetHasNavigationBar(this, false);

            // The view model is bound before InitializeComponent, so XAML bindings resolve against
            // it as soon as they are created.
            ViewModel = viewModel;
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes every back press, so this page is never popped that way.
            return true;
        }
    }
}
