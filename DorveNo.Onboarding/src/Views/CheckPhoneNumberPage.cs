using DorveNo.Onboarding.ViewModels;
using MobileFabric.Infrastructure.Interfaces;
using MobileFabric.UI.CustomControls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DorveNo.Common.Services;
using FFImageLoading.Forms;

namespace DorveNo.Onboarding.Views
{
    /// <summary>
    /// CheckPhoneNumberPage class, definition of the CheckPhoneNumberPage perspective
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Skip)]
    public partial class CheckPhoneNumberPage : ContentPageExtended, IView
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
		/// Initializes a new instance of the <see cref="CheckPhoneNumberPage"/> class.
		/// </summary>
		/// <param name="viewModel">View Model.</param>
		public CheckPhoneNumberPage(CheckPhoneNumberPageViewModel viewModel)
        {
            DependencyService.Get<IGoogleAnalyticsService>().RegisterScreen("CheckPhoneNumber", typeof(CheckPhoneNumberPage).AssemblyQualifiedName);

            NavigationPage.SetHasNavigationBar(this, false);

			ViewModel = viewModel;

            InitializeComponent();


            // Only iPhone X on iOS gets a 32-unit top inset; other devices keep the padding from
            // XAML.
            if (Device.OS == TargetPlatform.iOS)
            {
                if (DependencyService.Get<IDisplay>().isIPhoneX)
                {
                    BackgroundColor = this.BackgroundColor;
                    this.Padding = new Thickness(0,32,0,0);
                }
            }

			// Handlers are attached after InitializeComponent because the CodeNum fields are
			// created by it.
			CodeNum1.TextChanged += CodeNum1_TextChanged;
            CodeNum2.TextChanged += CodeNum2_TextChanged;
            CodeNum3.TextChanged += CodeNum3_TextChanged;
            CodeNum4.TextChanged += CodeNum4_TextChanged;
        }

        /// <summary>
        /// Keeps the box to one character. Setting Text back to the old value raises TextChanged
        /// again with that value. For example, a box holding "4" that receives "45" goes back to
        /// "4", and focus still moves on to the next box.
        /// </summary>
        void CodeNum1_TextChanged(object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            if (e.NewTextValue != null)
            {
                if (e.NewTextValue.Length > 1)
                {
                    CodeNum1.Text = e.OldTextValue;
                }
            }
            // if the element has text, move to the next element, otherwise let the text blank
            if (! string.IsNullOrEmpty(e.NewTextValue)) {
                CodeNum2.Focus();
            }
        }

        void CodeNum2_TextChanged(object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            if (e.NewTextValue != null)
            {
                if (e.NewTextValue.Length > 1)
                {
                    CodeNum2.Text = e.OldTextValue;
                }
            }
            // if the element has text, move to the next element, otherwise let the text blank
            if (!string.IsNullOrEmpty(e.NewTextValue)) {
                CodeNum3.Focus();
            }
        }

        void CodeNum3_TextChanged(object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            if (e.NewTextValue != null)
            {
                if (e.NewTextValue.Length > 1)
                {
                    CodeNum3.Text = e.OldTextValue;
                }
            }
            // if the element has text, move to the next element, otherwise let the text blank
            if (!string.IsNullOrEmpty(e.NewTextValue)) {
                CodeNum4.Focus();
            }
        }

        void CodeNum4_TextChanged(object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            if (e.NewTextValue != null)
            {
                if (e.NewTextValue.Length > 1)
                {
                    CodeNum4.Text = e.OldTextValue;
                }
            }
            // if the element has text, move to the next element, otherwise let the text blank
            if (!string.IsNullOrEmpty(e.NewTextValue))
            {
                // The last box gives up focus instead of wrapping back to the first.
                CodeNum4.Unfocus();
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Focus returns to the first box each time the page appears, not only on first load.
            CodeNum1.Focus();
        }

        #endregion

        #region Methods

        #endregion
    }
}
