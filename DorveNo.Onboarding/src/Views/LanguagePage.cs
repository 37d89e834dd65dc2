using DorveNo.Onboarding.ViewModels;
using MobileFabric.Infrastructure.Interfaces;
using MobileFabric.UI.CustomControls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DorveNo.Common.Services;


namespace DorveNo.Onboarding.Views
{
    /// <summary>
    /// LanguagePage class, definition of the LanguagePage perspective
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Skip)]
    public partial class LanguagePage : ContentPage, IView
    {
        #region IViewImplementation

        /// <summary>
        /// Gets or sets View Model 
        /// </summary>
        /// <value>The view model.</value>
        public IViewModel ViewModel
        {
            get
            {
                // The cast throws if BindingContext is not an IViewModel; a null context comes
                // back as null.
                return (IViewModel)BindingContext;
            }
            set
            {
                BindingContext = value;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="LanguagePage"/> class.
        /// </summary>
        /// <param name="viewModel">View Model.</param>
        public LanguagePage(LanguageViewModel viewModel)
        {
            // The navigation bar is hidden before the XAML loads, matching the other onboarding
            // pages.
            NavigationPage.SetHasNavigationBar(this, false);

            InitializeComponent();

            ViewModel = viewModel;
        }

        #endregion

        #region Methods

        #endregion
    }
}
