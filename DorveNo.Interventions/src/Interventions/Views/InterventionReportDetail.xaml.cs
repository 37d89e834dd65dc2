/*
 * Code-behind for the intervention report detail page. It hides the navigation bar, registers the
 * screen with the analytics service under its class name, and binds to the vehicles
 * MainPageViewModel that the list page has already filled with the chosen claim.
 */
using Xamarin.Forms;
using MobileFabric.Infrastructure.Interfaces;

using DorveNo.Common.Services;
using DorveNo.Common.CustomControls;

namespace DorveNo.Interventions.Views
{
	public partial class InterventionReportDetail : GenericPage, IView
    {
        public IViewModel ViewModel
        {
            get { return (IViewModel)BindingContext; }
            set { BindingContext = value; }
        }

        public InterventionReportDetail(Vehicles.ViewModels.MainPageViewModel viewModel)
        {
            NavigationPage.SetHasNavigationBar(this, false);

            DependencyService.Get<IGoogleAnalyticsService>().RegisterScreen(this.GetType().Name, this.GetType().AssemblyQualifiedName);
            InitializeComponent();
            this.ViewModel = viewModel;
        }

        /// <summary>
        /// Selection triggers no action here; the finally block clears SelectedItem so the row
        /// doesn't stay highlighted and can be tapped again.
        /// </summary>
        private void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                if (e == null)
                {
                    return;
                }
                ListView list = (ListView)sender;
                var item = list.SelectedItem;
            }
            catch { 
            }
            finally
            {
                ((ListView)sender).SelectedItem = null;
            }
        }
    }
}
