/*
 * Message page bound to ShareBreakdownViewModel; it registers itself with analytics, clears list
 * selections and hands the back button to the view model.
 */
using DorveNo.Common.CustomControls;
using DorveNo.TrackAndTrace.ViewModels;
using MobileFabric.Infrastructure.Interfaces;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;
using DorveNo.Common.Services;

namespace DorveNo.TrackAndTrace.Views
{
    [Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class ShareBreakdown : GenericPage, IView
    {
        public IViewModel ViewModel
        {
            get { return (IViewModel)BindingContext; }
            set { BindingContext = value; }
        }

        public ShareBreakdown(ShareBreakdownViewModel viewModel)
        {
			DependencyService.Get<IGoogleAnalyticsService>().RegisterScreen("Messages", typeof(ShareBreakdown).AssemblyQualifiedName);
			NavigationPage.SetHasNavigationBar(this, false);
            // The view model is assigned before InitializeComponent, so XAML bindings find their
            // context when the controls are built.
            ViewModel = viewModel;
            InitializeComponent();
            this.messagesList.ItemSelected += MessagesList_ItemSelected;
        }

        /// <summary>
        /// Resets the selection after every tap so no row stays highlighted.
        /// </summary>
        void MessagesList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }
        /// <summary>
        /// Returning true marks the hardware back press as handled; BackExecute decides what
        /// happens instead.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            ((ShareBreakdownViewModel)ViewModel).BackExecute();
            return true;
        }
    }
}
