using DorveNo.Common.CustomControls;
using DorveNo.Services.ViewModels;
using Xamarin.Forms;

using IViewModel = MobileFabric.Infrastructure.Interfaces.IViewModel;

namespace DorveNo.Services.Views
{
    /// <summary>
    /// Page described by the view model <see cref="WebViewPageViewModel"/>.
    /// </summary>
    public partial class WebViewPage : GenericPage, MobileFabric.Infrastructure.Interfaces.IView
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
        /// Initializes a new instance of the <see cref="WebViewPage"/> class.
        /// </summary>
        /// <param name="viewModel">View model describing the view.</param>
        public WebViewPage(WebViewPageViewModel viewModel)
        {
            // The page hides the navigation bar, so back handling goes through the view model.
            NavigationPage.SetHasNavigationBar(this, false);
            this.ViewModel = viewModel;
            this.InitializeComponent();            
        }

        #endregion

        /// <summary>
        /// Routes the hardware back button through the view model's navigation instead of the
        /// default pop; returning true marks the press as handled.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            //navigate to previous page
            (this.ViewModel as WebViewPageViewModel).BackExecute();
            return true;
        }
    }
}
