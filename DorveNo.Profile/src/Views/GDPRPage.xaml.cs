/*
 * Hosts the GDPR view model: it hides the navigation bar, builds the XAML layout and then sets the
 * view model as the binding context, which ViewModel reads back by casting.
 */
using MobileFabric.Infrastructure.Interfaces;
using DorveNo.Common.CustomControls;
using DorveNo.Profile.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveNo.Profile.Views
{
    public partial class GDPRPage : GenericPage, IView
    {
        public IViewModel ViewModel
        {
            get { return (IViewModel)BindingContext; }
            set { BindingContext = value; }
        }

        public GDPRPage(GDPRViewModel viewModel)
        {
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();
            this.ViewModel = viewModel;
        }
    }
}
