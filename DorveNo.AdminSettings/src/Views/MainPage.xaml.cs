/*
 * Builds the admin settings page around MainPageViewModel, hides the navigation bar and registers
 * the screen with the analytics service. A tapped row in listSkins is passed to SelectItemExecute,
 * and then the list's selection is cleared. The back button goes to the home page.
 */
using MobileFabric.Infrastructure.Interfaces;
using DorveNo.AdminSettings.ViewModels;
using DorveNo.Common.Services;
using DorveNo.DataTransferObjects.DTO;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveNo.AdminSettings.Views
{
    public partial class MainPage : Common.CustomControls.GenericPage, IView
    {
        public IViewModel ViewModel
        {
            get
            {
                // Gives null when the BindingContext is not an IViewModel.
                return BindingContext as IViewModel;
            }
            set
            {
                BindingContext = value;
            }
        }

        public MainPage(MainPageViewModel viewModel)
        {
            NavigationPage.SetHasNavigationBar(this, false);
            DependencyService.Get<IGoogleAnalyticsService>().RegisterScreen("Admin settings", typeof(Views.MainPage).AssemblyQualifiedName);

            InitializeComponent();
            ViewModel = viewModel;

            listSkins.ItemSelected += ListSkins_ItemSelected;
        }

        private void ListSkins_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e == null) return;

            var listView = (ListView)sender;

            // Setting SelectedItem to null below raises ItemSelected again with no item, and this
            // check skips that second event.
            if (listView.SelectedItem != null)
            {
                var selectedSkin = (Skin)e.SelectedItem;

                (this.ViewModel as MainPageViewModel).SelectItemExecute(selectedSkin);

                // Clearing the selection lets the same row raise ItemSelected again when it is
                // tapped.
                listView.SelectedItem = null;
            }
        }

        protected override bool OnBackButtonPressed()
        {
            ViewModel.ShellViewModel.NavigateToHome();
            // Returning true takes over the back press, so the default back navigation does not
            // run.
            return true;
        }
    }
}
