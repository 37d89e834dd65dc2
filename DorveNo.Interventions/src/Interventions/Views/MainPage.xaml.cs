/*
 * Code-behind for the intervention report list page, bound to the vehicles MainPageViewModel. When
 * a row is tapped it copies the claim and its derived display strings into that view model, then
 * opens InterventionReportDetail with a GoTo flag so that NavigatedTo returns early instead of
 * reloading the list.
 */
using Xamarin.Forms;
using MobileFabric.Infrastructure.Interfaces;
using DorveNo.Vehicles.ViewModels;

using DorveNo.Common.Services;
using DorveNo.Common.CustomControls;

namespace DorveNo.Interventions.Views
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

            // Unlike the detail page, this screen registers under a fixed name rather than its
            // class name.
            DependencyService.Get<IGoogleAnalyticsService>().RegisterScreen("InterventionReportList", this.GetType().AssemblyQualifiedName);
            InitializeComponent();
            this.ViewModel = viewModel;
        }

        private void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                if (e == null)
                {
                    return;
                }
                if (((ListView)sender).SelectedItem != null)
                {
                    // CarModel is built as model, dash, make: a model "A3" and make "B" give "A3 -
                    // B". TechnitianName comes from the view model's own lookup on the new
                    // ClaimDetail.
                    var item = ((ListView)sender).SelectedItem;
                    (this.ViewModel as MainPageViewModel).ClaimDetail = (DorveNo.DataTransferObjects.DTO.Mulesoft.Claim.Claim)item;
                    (this.ViewModel as MainPageViewModel).CarModel = (this.ViewModel as MainPageViewModel).ClaimDetail.objects.VehicleDetails.model + " - " + (this.ViewModel as MainPageViewModel).ClaimDetail.objects.VehicleDetails.make;
                    (this.ViewModel as MainPageViewModel).TechnitianName = (this.ViewModel as MainPageViewModel).GetTechnitianName();

                    // The detail page needs no claim in the parameters because the view model
                    // registers itself in the container and keeps the selection; GoTo only stops a
                    // reload.
                    MobileFabric.Infrastructure.Classes.NavigationParameters np = new MobileFabric.Infrastructure.Classes.NavigationParameters();
                    np.Parameters.Add("GoTo", true);
                    this.ViewModel.ShellViewModel.NavigateToPage(typeof(InterventionReportDetail), false, np);
                }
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
