/*
 * Hosts the terms view model in a page without a navigation bar and registers the screen with the
 * analytics service when one is available. It hides the back menu for modal views and pads the
 * validate button on iPhone X. The hardware back button is sent to the view model's BackExecute.
 */
#region Using Directives

using MobileFabric.Infrastructure.Interfaces;
using DorveNo.Common.Converters;
using DorveNo.Common.CustomControls;
using DorveNo.Common.Interfaces;
using DorveNo.Common.Services;
using DorveNo.Terms.ViewModels;
using Xamarin.Forms;

#endregion


namespace DorveNo.Terms.Views
{
	public partial class Terms : GenericPage, IView
	{
		public IViewModel ViewModel
		{
			get { return (IViewModel)BindingContext; }
			set { BindingContext = value; }
		}

		public Terms(MainPageViewModel viewModel)
		{
			//This is to hide navigation bar.
			NavigationPage.SetHasNavigationBar(this, false);

			ViewModel = viewModel;

			InitializeComponent();

			var googleAnalyticsService = DependencyService.Get<IGoogleAnalyticsService>();
			if (googleAnalyticsService != null) {
				googleAnalyticsService.RegisterScreen("Terms", typeof(Terms).AssemblyQualifiedName);
			}

			// IsModalView is already set here because the view model's constructor sets it for the
			// SYNEVEL case.
			if(viewModel.IsModalView) {
				HasBackMenu = false;
			}

			if (Device.OS == TargetPlatform.iOS && DependencyService.Get<IDisplay>().isIPhoneX) {
				validateButton.Padding = new Thickness(0, 0, 0, 20);
			}
		}

		protected override bool OnBackButtonPressed()
		{
			(ViewModel as MainPageViewModel).BackExecute();
			// Returning true stops the platform's own back navigation, since BackExecute has
			// already navigated.
			return true;
		}
	}
}
