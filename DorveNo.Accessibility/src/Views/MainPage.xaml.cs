/*
 * Shows a page without a navigation bar and registers it with the analytics service. It uses the
 * injected view model as its binding context and sends the back button to the shell's home
 * navigation.
 */
using DorveNo.Accessibility.ViewModels;
using DorveNo.Common.CustomControls;
using DorveNo.Common.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveNo.Accessibility.Views
{
    public partial class MainPage : GenericPage, MobileFabric.Infrastructure.Interfaces.IView
    {
        /// <summary>
        /// Backed only by BindingContext, so the getter's cast throws if the context holds an
        /// object that is not an IViewModel.
        /// </summary>
        public MobileFabric.Infrastructure.Interfaces.IViewModel ViewModel
        {
            get
            {
                return (MobileFabric.Infrastructure.Interfaces.IViewModel)BindingContext;
            }
            set
            {
                BindingContext = value;
            }
        }

        public MainPage(MainPageViewModel viewModel) : base()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            DependencyService.Get<IGoogleAnalyticsService>().RegisterScreen("Accessibility", typeof(MainPage).AssemblyQualifiedName);

            InitializeComponent();
            this.ViewModel = viewModel;
        }

        protected override bool OnBackButtonPressed()
        {
            ViewModel.ShellViewModel.NavigateToHome();
            // Returning true marks the press as handled, so the platform does not also pop this
            // page.
            return true;
        }
    }
}
