/*
 * Shows a feedback web page in the page's browser control. The constructor binds the view model
 * and converts the white-label rate-page URL through the multi-language converter. It then appends
 * the signed-in user's profile details as query parameters and loads the result. Pressing back
 * sends the shell home.
 */
using System.CodeDom.Compiler;
using MobileFabric.Infrastructure.Interfaces;
using DorveNo.Common.Classes;
using DorveNo.Common.Converters;
using DorveNo.Common.CustomControls;
using DorveNo.Common.Interfaces;
using DorveNo.Common.Services;
using DorveNo.DataTransferObjects.DTO;
using DorveNo.UserFeedback.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveNo.UserFeedback.Views
{
    public partial class MainPage : GenericPage, global::MobileFabric.Infrastructure.Interfaces.IView
    {
        /// <summary>
        /// Each non-empty field is appended as name=value plus '&amp;', and the trailing '&amp;' is
        /// trimmed at the end; for example url "x" with only FirstName "Ann" and Email "a@b" yields
        /// "x?FirstName=Ann&amp;Email=a@b", while a null profile yields "x?".
        /// </summary>
        private string PopulateUrlFeedback(string url)
        {
            LorreVikProfile profile = this.ViewModel.ShellViewModel.GetUser<LorreVikProfile>();
            string queryString = "?";
            if (profile != null)
            {
                if (!string.IsNullOrEmpty(profile.FirstName))
                {
                    queryString += "FirstName=" + profile.FirstName + "&";
                }
                if (!string.IsNullOrEmpty(profile.LastName))
                {
                    queryString += "LastName=" + profile.LastName + "&";
                }
                if (!string.IsNullOrEmpty(profile.Email))
                {
                    queryString += "Email=" + profile.Email + "&";
                }
                if (profile.Phones != null && profile.Phones.Count > 0)
                {
                    // Only the first phone in the list is sent.
                    queryString += "Gsm=" + profile.Phones[0].number + "&";
                }
                if (!string.IsNullOrEmpty(profile.MemberShipId))
                {
                    queryString += "MemberId=" + profile.MemberShipId + "&";
                }
                // DossierId comes from application properties rather than the profile, is appended
                // last without a trailing '&', and is added only when the stored value is a
                // non-empty string.
                if(ViewModel.ShellViewModel.ApplicationProperties.ContainsKey("cidDos"))
                {
                  var cidDossier = ViewModel.ShellViewModel.ApplicationProperties["cidDos"] as string;
                    if (!string.IsNullOrEmpty(cidDossier))
                    {
                        queryString += "DossierId=" + cidDossier;
                    }
                }
                
            }
            // A null url concatenates as empty, so the result is just the query string.
            return (url + queryString).TrimEnd('&');
        }

        public IViewModel ViewModel
        {
            get { return (IViewModel)BindingContext; }
            set { BindingContext = value; }
        }

        public MainPage(MainPageViewModel viewModel)
        {
            NavigationPage.SetHasNavigationBar(this, false);

            DependencyService.Get<IGoogleAnalyticsService>().RegisterScreen("UserFeedback", typeof(MainPage).AssemblyQualifiedName);
            InitializeComponent();

            // The view model must be set before the URL is built, because PopulateUrlFeedback
            // reaches the shell through BindingContext.
            this.ViewModel = viewModel;
            IWhiteLabelSettings shellViewModel = (this.ViewModel.ShellViewModel as IWhiteLabelSettings);
            IWhiteLabelMultiLanguageToStringConverter whiteLabelConvert = new IWhiteLabelMultiLanguageToStringConverter();

            // The 'as string' cast yields null if the converter returns a non-string.
            string feedbackUrl = whiteLabelConvert.Convert(shellViewModel.WhiteLabelSettings.userFeedback.ratePageUrl, null, null, null) as string;

            string urlToLoad = PopulateUrlFeedback(feedbackUrl);
            this.browser.Source = urlToLoad;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled, so the default back navigation does
            // not also run.
            this.ViewModel.ShellViewModel.NavigateToHome();
            return true;
        }
    }
}
