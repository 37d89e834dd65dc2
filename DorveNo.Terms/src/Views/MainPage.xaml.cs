#region Using Directives

using MobileFabric.Infrastructure.Interfaces;
using DorveNo.Common.CustomControls;
using DorveNo.Common.Services;
using DorveNo.Terms.ViewModels;
using Xamarin.Forms;

#endregion


namespace DorveNo.Terms.Views
{
	public partial class MainPage : GenericPage, IView
	{
		public IViewModel ViewModel
		{
			get { return (IViewModel)BindingContext; }
			set { BindingContext = value; }
		}

		/// <summary>
		/// The web view is bound to the view model's Html: the document its constructor or
		/// NavigatedTo chose, the generic terms when nothing else was asked for.
		/// </summary>
		public MainPage(MainPageViewModel viewModel)
		{
			//This is to hide navigation bar.
			NavigationPage.SetHasNavigationBar(this, false);

			ViewModel = viewModel;

			// The view model is bound before InitializeComponent so bindings declared in XAML
			// resolve against it on first load.
			InitializeComponent();

			DependencyService.Get<IGoogleAnalyticsService>().RegisterScreen("Terms", typeof(MainPage).AssemblyQualifiedName);
		}
	}
}
