/*
 * Shows the GDPR screen bound to the given view model, with the navigation bar hidden. On an
 * iPhone X it adds 32 units of top padding and 20 of bottom padding.
 */
using MobileFabric.Infrastructure.Interfaces;
using MobileFabric.UI.CustomControls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DorveNo.Onboarding.ViewModels;
using DorveNo.Common.Services;
using FFImageLoading.Forms;

namespace DorveNo.Onboarding.Views
{
    [XamlCompilation(XamlCompilationOptions.Skip)]
    public partial class GDPRPage : ContentPageExtended, IView
    {
        public IViewModel ViewModel
        {
            get { return (IViewModel)BindingContext; }
            set
            {
                BindingContext = value;
            }
        }

        public GDPRPage(GDPRViewModel viewModel)
        {
            NavigationPage.SetHasNavigationBar(this, false);
			InitializeComponent();
			// The view model is bound after InitializeComponent builds the XAML, so bindings
			// resolve on this assignment.
			ViewModel = viewModel;

            if (Device.OS == TargetPlatform.iOS)
            {
                if (DependencyService.Get<IDisplay>().isIPhoneX)
                {
                    BackgroundColor = this.BackgroundColor;
                    this.Padding = new Thickness(0, 32, 0, 20);
                }
            }
        }
	}
}
