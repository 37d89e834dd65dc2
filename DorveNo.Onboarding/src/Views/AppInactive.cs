using DorveNo.Onboarding.ViewModels;
using MobileFabric.Infrastructure.Interfaces;
using MobileFabric.UI.CustomControls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DorveNo.Common.Services;

namespace DorveNo.Onboarding.Views
{
	/// <summary>
	/// AppInactive class, definition of the AppInactive perspective
	/// </summary>
	[XamlCompilation(XamlCompilationOptions.Skip)]
	public partial class AppInactive : ContentPage, IView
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
				// The cast throws if BindingContext holds something that is not an IViewModel; a
				// null context is returned as null.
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
		/// Initializes a new instance of the <see cref="AppInactive"/> class.
		/// </summary>
		/// <param name="viewModel">View Model.</param>
		public AppInactive(MandatoryUpdateViewModel viewModel)
		{
			NavigationPage.SetHasNavigationBar(this, false);

			// Registers the screen with analytics under a fixed display name plus the type's
			// assembly-qualified name.
			DependencyService.Get<IGoogleAnalyticsService>().RegisterScreen("App Inactive page", typeof(AppInactive).AssemblyQualifiedName);

			NavigationPage.SetHasNavigationBar(this, false);

            ViewModel = viewModel;

			InitializeComponent();
        }

		#endregion

		#region Methods

		#endregion
	}
}
