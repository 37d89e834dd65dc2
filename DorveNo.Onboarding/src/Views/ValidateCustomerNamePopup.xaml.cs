/*
 * A XAML-compiled popup view that binds to the phone-number check view model passed in.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DorveNo.Onboarding.ViewModels;

namespace DorveNo.Onboarding.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ValidateCustomerNamePopup : ContentView
	{
		public ValidateCustomerNamePopup(CheckPhoneNumberPageViewModel vm)
		{
			// The context is set before the XAML loads, so bindings resolve against the view model
			// as they are created.
			BindingContext = vm;
			InitializeComponent();
		}
	}
}
