using DorveNo.Common.CustomControls;
using DorveNo.Common.Services;
using DorveNo.Services.ViewModels;
using Xamarin.Forms;

using IViewModel = MobileFabric.Infrastructure.Interfaces.IViewModel;

namespace DorveNo.Services.Views
{
    /// <summary>
    /// Page described by the view model <see cref="MainPageViewModel"/>.
    /// </summary>
    public partial class MainPage : GenericPage, MobileFabric.Infrastructure.Interfaces.IView
    {
        #region Properties

        /// <summary>
        /// View model bound to the page.
        /// </summary>
        public IViewModel ViewModel
        {
            get { return (IViewModel)this.BindingContext; }
            set { this.BindingContext = value; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="MainPage"/> class.
        /// </summary>
        /// <param name="viewModel">View model describing the view.</param>
        public MainPage(MainPageViewModel viewModel)
        {
            NavigationPage.SetHasNavigationBar(this, false);
            // Registers the screen for analytics on every construction, before the view model is
            // bound.
            DependencyService.Get<IGoogleAnalyticsService>().RegisterScreen("Touring Services", typeof(MainPage).AssemblyQualifiedName);
            // The binding context must be set before InitializeComponent so XAML bindings resolve
            // against this view model.
            this.ViewModel = viewModel;
            this.InitializeComponent();
        }

        #endregion
    }
}
