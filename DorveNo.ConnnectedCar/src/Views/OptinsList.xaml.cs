/*
 * Lists NotificationHistoryDTO items bound to an OptinsListViewModel. The page hides its
 * navigation bar, registers its screen with the analytics service, and clears the list selection
 * after every tap.
 */
using MobileFabric.Infrastructure.Interfaces;
using DorveNo.Common.CustomControls;
using DorveNo.Common.Services;
using DorveNo.ConnnectedCar.ViewModels;
using DorveNo.DataTransferObjects.DTO;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveNo.ConnnectedCar.Views
{
    public partial class OptinsList : GenericPage, IView
    {
        public IViewModel ViewModel
        {
            get { return (IViewModel)BindingContext; }
            set { BindingContext = value; }
        }
        public OptinsList(OptinsListViewModel viewModel)
        {
            NavigationPage.SetHasNavigationBar(this, false);
            // The screen is registered under a fixed name and this page's assembly-qualified type
            // name.
            DependencyService.Get<IGoogleAnalyticsService>().RegisterScreen("OptinsList", typeof(OptinsList).AssemblyQualifiedName);

            InitializeComponent();
            ViewModel = viewModel;
        }

        void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                // Returning here still runs the finally block, so the selection is cleared anyway.
                if (e == null) return;
                // Clearing SelectedItem in finally raises this handler again with a null
                // selection, and this check stops that second pass from casting.
                if (((ListView)sender).SelectedItem != null)
                {
                    // Any other item type makes this cast throw InvalidCastException, which the
                    // empty catch swallows.
                    var item = (NotificationHistoryDTO)((ListView)sender).SelectedItem;
                }
            }
            catch (System.Exception)
            {                
            }
            finally
            {
                ((ListView)sender).SelectedItem = null;
            }
        }
    }
}
