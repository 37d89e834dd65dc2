/*
 * Shows the digital-intake confirmation for a ConfirmViewModel and shrinks its texts and icon on
 * small screens. The back button is routed to the view model's BackExecute.
 */
using DorveNo.Assistance.ViewModels;
using DorveNo.Common.CustomControls;
using DorveNo.Common.Constants;
using DorveNo.Common.Services;
using MobileFabric.Infrastructure.Interfaces;
using MobileFabric.UI.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FFImageLoading.Forms;

namespace DorveNo.Assistance.Views
{
    public partial class DigitalIntakeConfirm : GenericPage, IView
    {
        public DigitalIntakeConfirm(ConfirmViewModel viewModel)
        {
            DependencyService.Get<IGoogleAnalyticsService>().RegisterScreen("DigitalIntakeConfirm", typeof(DigitalIntakeConfirm).AssemblyQualifiedName);

            InitializeComponent();
            this.ViewModel = viewModel;

            ScreenSizeService = DependencyService.Get<IScreenSizeService>();
            // Applies only at widths up to ModuleConstants.SmallDeviceWidth. Both texts drop to
            // size 16, the icon to 120 high, and the text stack moves down 5; wider screens keep
            // the XAML values.
            if (this.ScreenSizeService.GetScreenSize().Width <= ModuleConstants.SmallDeviceWidth)
            {
                this.digitalIntakeText1.FontSize = 16;
                this.digitalIntakeText2.FontSize = 16;
                this.digitalIntakeIcon.HeightRequest = 120;
                this.StackdigitalIntakeText.TranslationY = 5;
            }
        }

        public IViewModel ViewModel
        {
            get { return (IViewModel)BindingContext; }
            set { BindingContext = value; }
        }

        public IScreenSizeService ScreenSizeService { get; set; }

        protected override bool OnBackButtonPressed()
        {
            (ViewModel as ConfirmViewModel).BackExecute();
            // Returning true marks the back press as handled, so the page leaves only if
            // BackExecute navigates.
            return true;
        }
    }
}
