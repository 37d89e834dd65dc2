/*
 * Hosts the support screen without a navigation bar. It registers the screen with analytics,
 * builds the XAML, and then binds the injected view model, which the ViewModel property reads back
 * by casting BindingContext.
 */
using MobileFabric.Infrastructure.Interfaces;
using DorveNo.Common.CustomControls;
using DorveNo.Common.Services;
using DorveNo.Support.ViewModels;
using Xamarin.Forms;

namespace DorveNo.Support.Views
{
    public partial class MainPage : GenericPage, IView
    {
        public IViewModel ViewModel
        {
            get { return (IViewModel)BindingContext; }
            set { BindingContext = value; }
        }

        public MainPage(MainPageViewModel viewModel)
        {
            NavigationPage.SetHasNavigationBar(this, false);
            DependencyService.Get<IGoogleAnalyticsService>().RegisterScreen("Support", typeof(MainPage).AssemblyQualifiedName);
            InitializeComponent();
            // The view model is assigned after InitializeComponent, so XAML bindings resolve once
            // the context is set.
            ViewModel = viewModel;
        }

        /// <summary>
        /// Back goes home, like the other menu pages; true marks the press as handled.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            ViewModel.ShellViewModel.NavigateToHome();
            return true;
        }
    }
}
