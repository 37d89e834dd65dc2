/*
 * A Xamarin.Forms page that hides its navigation bar, registers itself with the analytics service
 * and uses its binding context as the view model.
 */
using MobileFabric.Infrastructure.Interfaces;
using DorveNo.Assistance.ViewModels;
using DorveNo.Common.CustomControls;
using DorveNo.Common.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveNo.Assistance.Views
{
    public partial class WaitingScreen : GenericPage, IView
    {
        /// <summary>
        /// Getting returns null whenever BindingContext is not an IViewModel.
        /// </summary>
        public IViewModel ViewModel { get => BindingContext as IViewModel; set => BindingContext = value; }

        private bool _animationStarted;

        public WaitingScreen(WaitingScreenViewModel viewModel)
        {
            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);

            DependencyService.Get<IGoogleAnalyticsService>().RegisterScreen("WaitingScreenAssist", typeof(WaitingScreen).AssemblyQualifiedName);
            InitializeComponent();
            // Assigned after InitializeComponent, so the XAML elements already exist when their
            // bindings resolve against the view model.
            ViewModel = viewModel;
        }

        /// <summary>
        /// This constructor skips the navigation bar setting, the analytics registration and the
        /// view model.
        /// </summary>
        public WaitingScreen()
        {
            InitializeComponent();
        }
    }
}
