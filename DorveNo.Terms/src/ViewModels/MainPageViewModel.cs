/*
 * Chooses which HTML document and title the terms page binds to, and what accepting it reports
 * back. The constructor handles the SYNEVEL request and marks the model modal. NavigatedTo then
 * loads a GDPR option's help file when one is passed, or the generic terms otherwise.
 * AcceptExecute returns to the previous page with the accepted option or a TermsAccepted flag, and
 * a modal view returns with no parameters.
 */
using System.Windows.Input;
using MobileFabric.Communication.Classes;
using MobileFabric.Infrastructure.Classes;
using MobileFabric.Infrastructure.Interfaces;
using DorveNo.Common.Classes;
using Microsoft.Practices.Unity;
using DorveNo.Common.Converters;
using DorveNo.Common.Interfaces;
using Xamarin.Forms;

namespace DorveNo.Terms.ViewModels
{
	/// <summary>
	/// Shows one of three documents: the SYNEVEL terms (modal), a GDPR option's help file, or the
	/// generic terms.
	/// </summary>
	public class MainPageViewModel : MyViewModel, INavigated
	{
		#region Private
		/// <summary>
		/// Holds the GDPR option being shown and stays null for the generic terms, which is how
		/// AcceptExecute tells the two cases apart.
		/// </summary>
		GDPROption _option;
		private string _html;
		private bool _isValidateVisible;
		/// <summary>
		/// True only in the SYNEVEL case. It keeps NavigatedTo from replacing the document, makes
		/// the Terms page hide its back menu, and is passed on to NavigateToPrevious.
		/// </summary>
		public bool IsModalView = false;
		#endregion

		#region Public

		public string Html
		{
			get { return _html; }
			set { SetField(ref _html, value, "Html"); }
		}
		public bool IsValidateVisible
		{
			get { return _isValidateVisible; }
			set { SetField(ref _isValidateVisible, value, nameof(IsValidateVisible)); }
		}
		public ICommand BackCommand => new Command(BackExecute);

		public ICommand AcceptCommand => new Command(AcceptExecute);
		#endregion

		#region Constructor
		public MainPageViewModel(IUnityContainer container, IShellViewModel shellViewModel, NavigationParameters navigationParameters) : base(container, shellViewModel)
		{
			// The "SYNEVEL" case is set up at construction so IsModalView is already true when
			// NavigatedTo runs and skips the generic terms.
			if (navigationParameters.Parameters.ContainsKey("SYNEVEL"))
			{
				var _converter = new IWhiteLabelMultiLanguageToStringConverter();
				IsModalView = true;
				IsValidateVisible = true;
				Html = _converter.Convert((ShellViewModel as IWhiteLabelSettings).WhiteLabelSettings.synevel.appTermsUrl, null, null, null) as string;
				Title = _converter.Convert((ShellViewModel as IWhiteLabelSettings).WhiteLabelSettings.synevel.appTermsLabel, null, null, null) as string;
			}
		}
		#endregion

		#region Interface Implementation
		public void NavigatedTo(NavigationParameters navigationParameters)
		{
			var _converter = new IWhiteLabelMultiLanguageToStringConverter();

			if (navigationParameters.Parameters.ContainsKey("ValidatingGDPROption"))
			{
				_option = navigationParameters.Parameters["ValidatingGDPROption"] as GDPROption;
				// An option that is already accepted is shown without the validate button, and the
				// HelpButton option never has one, whatever its accepted state.
				IsValidateVisible = !_option.isAccepted;

				if (_option.code == "HelpButton")
				{
					IsValidateVisible = false;
				}

				// The converter turns the option's help file location and title into the strings
				// the page binds to.
				Html = _converter.Convert(_option.helpFileLocation, null, null, null) as string;
				Title = _converter.Convert(_option.title, null, null, null) as string;
			}
			else if (!IsModalView)
			{
				// Reached only when no option was passed and the view is not modal, so the SYNEVEL
				// document set by the constructor is left in place.
				IsValidateVisible = true;
				Html = _converter.Convert((ShellViewModel as IWhiteLabelSettings).WhiteLabelSettings.terms.file, null, null, null) as string;
				Title = _converter.Convert((ShellViewModel as IWhiteLabelSettings).WhiteLabelSettings.terms.labelTerms, null, null, null) as string;
			}
		}

		public void NavigatedFrom()
		{
		}
		#endregion

		#region Methods
		public void LoadData()
		{
		}

		public void BackExecute()
		{
			// Goes back without parameters, so nothing is reported as accepted.
			ShellViewModel.NavigateToPrevious(IsModalView,null,true);
		}
		public void AcceptExecute()
		{
			if (IsModalView)
			{
				// The modal SYNEVEL view reports nothing back, and accepting just closes it.
				ShellViewModel.NavigateToPrevious(IsModalView, null, true);
			}
			else
			{
				var _pageParameters = new NavigationParameters();
				// If is a generic option
				if (_option == null)
				{
					_pageParameters.Parameters.Add("TermsAccepted", true);
				}
				else
				{
					// The option object itself is marked accepted before it is passed back, so the
					// previous page gets that same instance with isAccepted set.
					_option.isAccepted = true;
					_pageParameters.Parameters.Add("ValidatingGDPROption", _option);
				}

				ShellViewModel.NavigateToPrevious(IsModalView, _pageParameters, true);
			}
		}

		#endregion

		public override void LoadData(NavigationParameters navigationParameters)
		{
		}
		public override async void ActionNoConnexionException()
		{
			// Connection and service failures are shown as translated messages with a single Ok
			// button.
			await ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Warning"), TranslatorManager.GetTranslation("NoInternetConnectionMessage"), "Ok");
		}
		public override async void ActionServiceException(ServiceException ex)
		{
			await ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Information"), TranslatorManager.GetTranslation("ErrorTryAgain"), "Ok");
		}
		public override async void ActionUnHandledException(System.Exception ex)
		{
			await ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Information"), TranslatorManager.GetTranslation("ErrorTryAgain"), "Ok");
		}
	}
}
