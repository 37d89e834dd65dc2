/*
 * Code-behind for the smart call confirmation page. It registers the screen with the analytics
 * service, binds a SmartCallViewModel, and shrinks several texts and the icon on narrow screens.
 * Back presses go to the view model, and leaving the page stops the view model's timer.
 */
using DorveNo.Assistance.ViewModels;
using DorveNo.Common.Constants;
using DorveNo.Common.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveNo.Assistance.Views
{
    public partial class SmartCallConfirm : DorveNo.Common.CustomControls.GenericPage, MobileFabric.Infrastructure.Interfaces.IView
    {
        public MobileFabric.Infrastructure.Interfaces.IViewModel ViewModel
        {
            get => (MobileFabric.Infrastructure.Interfaces.IViewModel)this.BindingContext;
            set => this.BindingContext = value;
        }

        public MobileFabric.UI.Services.IScreenSizeService ScreenSizeService { get; set; }

        private string _textFreeEntry;
        public SmartCallConfirm(SmartCallViewModel viewModel)
        {
            // Registered before InitializeComponent, using the type's assembly-qualified name.
            DependencyService.Get<DorveNo.Common.Services.IGoogleAnalyticsService>().RegisterScreen("SmartCallConfirm", typeof(SmartCallConfirm).AssemblyQualifiedName);
            InitializeComponent();
            ViewModel = viewModel;
            ScreenSizeService = DependencyService.Get<MobileFabric.UI.Services.IScreenSizeService>();

            // A width at or below ModuleConstants.SmallDeviceWidth counts as small: the fonts drop
            // to 16 and 14, the icon to 120 high, and the text stack moves down by 5.
            if (this.ScreenSizeService.GetScreenSize().Width <= ModuleConstants.SmallDeviceWidth)
            {
                this.callIntakeText1.FontSize = 16;
                this.callIntakeText2.FontSize = 16;
                this.callIntakeText3.FontSize = 16;
                this.EstimatedTimeText.FontSize = 14;

                this.callIntakeIcon.HeightRequest = 120;
                this.StackcallIntakeText.TranslationY = 5;

            }

        }

       

        /// <summary>
        /// Returning true consumes the back press and leaves navigation to the view model's
        /// BackExecute.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            (ViewModel as SmartCallViewModel).BackExecute();
            return true;
        }

        /// <summary>
        /// Clearing IsTimerRunning on each disappearance stops the timer whether the page was left
        /// by back press or by navigation.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            (ViewModel as SmartCallViewModel).IsTimerRunning = false;
        }
    }
}
