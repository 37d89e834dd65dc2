/*
 * Shows FlyZen as a page that hosts an embedded browser. The constructor hides the navigation bar,
 * registers the screen with analytics and binds the view model. It then loads a localized URL
 * taken from the shell's white-label settings, and the back button sends the user home.
 */
using MobileFabric.Infrastructure.Interfaces;
using DorveNo.Common.Converters;
using DorveNo.Common.CustomControls;
using DorveNo.Common.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DorveNo.FlyZen.ViewModel;
using DorveNo.Common.Services;

namespace DorveNo.FlyZen.Views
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
            var googleAnalyticsService = DependencyService.Get<IGoogleAnalyticsService>();
            googleAnalyticsService.RegisterScreen("FlyZen", typeof(MainPage).AssemblyQualifiedName);

            InitializeComponent();

            // This must run before the white-label lookup below, because the ViewModel getter
            // reads it back from BindingContext.
            ViewModel = viewModel;

            var whiteLabelSettings = ViewModel.ShellViewModel as IWhiteLabelSettings;
            var url = new IWhiteLabelMultiLanguageToStringConverter().Convert(
                whiteLabelSettings.WhiteLabelSettings.flyZen.Url, null, null, null) as string;

            // If the converted URL is null or empty, the browser source is left unset.
            if (!string.IsNullOrEmpty(url))
            {
                string newurl = $"{url}";
                browser.Source = newurl;
            }
        }



        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override bool OnBackButtonPressed()
        {
            ViewModel.ShellViewModel.NavigateToHome();
            // Returning true marks the back press as handled, so the default back navigation does
            // not also run.
            return true;
        }

    }

    
}
