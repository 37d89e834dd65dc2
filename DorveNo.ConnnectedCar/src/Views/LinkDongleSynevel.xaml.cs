using DorveNo.Common.CustomControls;
using DorveNo.ConnnectedCar.ViewModels;
using MobileFabric.Infrastructure.Interfaces;
using Xamarin.Forms;

namespace DorveNo.ConnnectedCar.Views
{
    /// <summary>
    /// Entry of the dongle IMEI to link it to the car.
    /// </summary>
    public partial class LinkDongleSynevel : GenericPage, IView
    {
        public IViewModel ViewModel
        {
            get { return (IViewModel)BindingContext; }
            set { BindingContext = value; }
        }

        public LinkDongleSynevel(LinkDongleSynevelViewModel viewModel)
        {
            // The page has its own back button, bound to the view model.
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();
            ViewModel = viewModel;
        }
    }
}
