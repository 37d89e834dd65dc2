/*
 * Page for one travel risk report, with the navigation bar hidden and ReportDetailsViewModel as
 * BindingContext.
 */
using MobileFabric.Infrastructure.Interfaces;
using DorveNo.Common.CustomControls;
using DorveNo.Hozint.ViewModels;
using Xamarin.Forms;

namespace DorveNo.Hozint.Views
{
    public partial class ReportDetails : GenericPage, IView
    {
        public IViewModel ViewModel
        {
            get { return (IViewModel)BindingContext; }
            set { BindingContext = value; }
        }

        public ReportDetails(ReportDetailsViewModel viewModel)
        {
            // Set before InitializeComponent so the bar is already hidden when the page first
            // shows.
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();
            // Assigned after InitializeComponent so the XAML bindings resolve against this view
            // model.
            ViewModel = viewModel;
        }
    }
}
