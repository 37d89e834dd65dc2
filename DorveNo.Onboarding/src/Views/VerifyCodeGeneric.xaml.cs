/*
 * A page for entering a four-digit verification code in four one-character boxes. The constructor
 * registers the screen for analytics, binds the view model and wires one TextChanged handler per
 * box. Each handler keeps its box to one character and moves focus to the next box. The last box
 * releases focus instead. OnAppearing focuses the first box.
 */
using MobileFabric.UI.CustomControls;
using Xamarin.Forms;
using DorveNo.Onboarding.ViewModels;
using DorveNo.Common.Services;
using Xamarin.Forms.Xaml;
using MobileFabric.Infrastructure.Interfaces;

namespace DorveNo.Onboarding.Views
{
	public partial class VerifyCodeGeneric : ContentPageExtended, IView
	{
		/// <summary>
		/// Stores nothing itself; the getter casts BindingContext, so it throws if that context is
		/// not an IViewModel.
		/// </summary>
		public IViewModel ViewModel { get { return (IViewModel)this.BindingContext; } set { this.BindingContext = value; } }

		public VerifyCodeGeneric(VerifyCodeGenericViewModel viewModel)
		{
            DependencyService.Get<IGoogleAnalyticsService>().RegisterScreen("VerifyDoubleAuthCode", typeof(VerifyCodeGeneric).AssemblyQualifiedName);
            NavigationPage.SetHasNavigationBar(this, false);
            // Assigned before InitializeComponent, so the XAML controls pick up this binding
            // context as they are created.
            this.ViewModel = viewModel;
            InitializeComponent();

            if (Device.OS == TargetPlatform.iOS && DependencyService.Get<IDisplay>().isIPhoneX)
            {
                BackgroundColor = this.BackgroundColor;
                // Shifts content down 32 units, only on an iOS device that the display service
                // reports as an iPhone X.
                Padding = new Thickness(0, 32, 0, 0);
            }

            CodeNum1.TextChanged += CodeNum1_TextChanged;
            CodeNum2.TextChanged += CodeNum2_TextChanged;
            CodeNum3.TextChanged += CodeNum3_TextChanged;
            CodeNum4.TextChanged += CodeNum4_TextChanged;
		}


        private void CodeNum1_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Rolls back longer input. Typing 7 into a box holding 4 gives "47", which is reset to
            // "4", and focus still advances.
            if (e.NewTextValue != null && e.NewTextValue.Length > 1)
            {
                CodeNum1.Text = e.OldTextValue;
            }
            // Clearing a box leaves focus where it is.
            if (!string.IsNullOrEmpty(e.NewTextValue))
                CodeNum2.Focus();
        }
        private void CodeNum2_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (e.NewTextValue != null && e.NewTextValue.Length > 1)
            {
                CodeNum2.Text = e.OldTextValue;
            }
            if (!string.IsNullOrEmpty(e.NewTextValue))
                CodeNum3.Focus();
        }
        private void CodeNum3_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (e.NewTextValue != null && e.NewTextValue.Length > 1)
            {
                CodeNum3.Text = e.OldTextValue;
            }
            if (!string.IsNullOrEmpty(e.NewTextValue))
                CodeNum4.Focus();
        }
        private void CodeNum4_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (e.NewTextValue != null && e.NewTextValue.Length > 1)
            {
                CodeNum4.Text = e.OldTextValue;
            }
            if (!string.IsNullOrEmpty(e.NewTextValue))
                CodeNum4.Unfocus();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            CodeNum1.Focus();
        }
    }
}
