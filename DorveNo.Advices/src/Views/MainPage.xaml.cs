/*
 * Code-behind for the advice page. The constructor hides the navigation bar, registers the screen
 * with analytics and sets the given view model as BindingContext. The hardware back button goes
 * home instead of popping the page.
 */
using MobileFabric.Infrastructure.Interfaces;
using DorveNo.Common.Classes;
using DorveNo.Advices.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DorveNo.Common.Services;

namespace DorveNo.Advices.Views
{
    public partial class MainPage : ContentPage, IView
    {
        public MainPage(MainPageViewModel viewModel)
        {
            NavigationPage.SetHasNavigationBar(this, false);
            DependencyService.Get<IGoogleAnalyticsService>().RegisterScreen("Practical Advice", typeof(MainPage).AssemblyQualifiedName);
            InitializeComponent();
            // ViewModel is stored in BindingContext, so setting it after InitializeComponent binds
            // the loaded XAML to this view model.
            ViewModel = viewModel;
        }

        protected override bool OnBackButtonPressed()
        {
            ViewModel.ShellViewModel.NavigateToHome();

            // Returning true marks the back press as handled, so the default pop does not happen
            // after NavigateToHome.
            return true;
        }

        #region IView implementation

        public IViewModel ViewModel
        {
            get { return (IViewModel)BindingContext;  }
            set { BindingContext = value; }
        }

        #endregion
    }
}
