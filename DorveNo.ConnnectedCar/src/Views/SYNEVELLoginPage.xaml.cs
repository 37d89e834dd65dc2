using DorveNo.Common.CustomControls;
using DorveNo.ConnnectedCar.ViewModels;
using MobileFabric.Infrastructure.Interfaces;
using Xamarin.Forms;

namespace DorveNo.ConnnectedCar.Views
{
    /// <summary>
    /// Sign-in with the connected-car account (e-mail and password).
    /// </summary>
    public partial class SYNEVELLoginPage : GenericPage, IView
    {
        public IViewModel ViewModel
        {
            get { return (IViewModel)BindingContext; }
            set { BindingContext = value; }
        }

        public SYNEVELLoginPage(SYNEVELLoginViewModel viewModel)
        {
            // The page has its own back button, bound to the view model.
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();
            ViewModel = viewModel;
        }
    }
}
