#region Using Directives

using MobileFabric.Infrastructure.Interfaces;
using DorveNo.Common.Converters;
using DorveNo.Common.CustomControls;
using DorveNo.Common.Interfaces;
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
		/// This page always shows the generic terms file and reads it straight from the shell's
		/// white-label settings, not from the view model's Html.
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

			var _converter = new IWhiteLabelMultiLanguageToStringConverter();
			// The converter picks the language-specific string from the multi-language value; its
			// result is used directly as the web view address.
			browser.Source = _converter.Convert(((viewModel.ShellViewModel) as IWhiteLabelSettings).WhiteLabelSettings.terms.file, null, null, null) as string;
		}
	}
}
