/*
 * Shows a web page in the services module: NavigatedTo reads its url and title from the navigation
 * parameters and exposes them for binding. BackCommand and the page's hardware back button both
 * call BackExecute to return to the previous page. The constructor sets nothing, so both values
 * stay unset until NavigatedTo runs.
 */
using System;
using System.Windows.Input;
using Microsoft.Practices.Unity;
using MobileFabric.Communication.Classes;
using MobileFabric.Infrastructure.Classes;
using MobileFabric.Infrastructure.Interfaces;
using DorveNo.Common.Classes;
using Xamarin.Forms;

namespace DorveNo.Services.ViewModels
{
    public class WebViewPageViewModel : MyViewModel, INavigated
    {
        #region Attributes
        /// <summary>
        /// Set only from the webViewUrl navigation parameter in NavigatedTo.
        /// </summary>
        private string _webViewUrl;

        private string _title;
        #endregion

        #region Properties
        public string WebViewUrl
        {
            get { return this._webViewUrl; }
            set { this.SetField(ref this._webViewUrl, value, "WebViewUrl"); }
        }

        public string Title
        {
            get { return this._title; }
            set { this.SetField(ref this._title, value, "Title"); }
        }

        public ICommand BackCommand
        {
            get { return new Command(this.BackExecute); }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="WebViewPageViewModel" /> class.
        /// </summary>
        /// <param name="container">Unity dependency container.</param>
        /// <param name="shellViewModel">Shell view model.</param>
        public WebViewPageViewModel(IUnityContainer container, IShellViewModel shellViewModel) : base(container, shellViewModel)
        {
           
        }
        #endregion

        #region INavigated Implementations
        public void NavigatedFrom()
        {
          //N/A
        }

        /// <summary>
        /// Each key is read only if present, so a missing key leaves the earlier value in place
        /// rather than clearing it. The keys match those that MainPageViewModel.NavigateToWebView
        /// adds.
        /// </summary>
        public void NavigatedTo(NavigationParameters navigationParameters)
        {
            if (navigationParameters.Parameters.ContainsKey("webViewUrl") == true)
            {
                this.WebViewUrl = navigationParameters.Parameters["webViewUrl"].ToString();
            }
            if (navigationParameters.Parameters.ContainsKey("Title") == true)
            {
                this.Title = navigationParameters.Parameters["Title"].ToString();
            }
        }
        /// <summary>
        /// Public because WebViewPage.OnBackButtonPressed calls it directly as well as through
        /// BackCommand, so both back paths navigate the same way.
        /// </summary>
        public void BackExecute()
        {
            this.ShellViewModel.NavigateToPrevious(false, null, true);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Loads the page data; nothing to load here.
        /// </summary>
        /// <param name="navigationParameters">Navigation parameters.</param>
        public override void LoadData(NavigationParameters navigationParameters)
        {
        }

        /// <summary>
        /// Error connection Show message error
        /// </summary>
        public override async void ActionNoConnexionException()
        {
            // As in the list page, these handlers only show a translated message, and the service
            // and unhandled cases show the same text.
            await this.ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Warning"), TranslatorManager.GetTranslation("NoInternetConnectionMessage"), "Ok");
        }

        /// <summary>
        /// Service Exception
        /// </summary>
        /// <param name="ex">ServiceException</param>
        public override async void ActionServiceException(ServiceException ex)
        {
            await this.ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Information"), TranslatorManager.GetTranslation("ErrorTryAgain"), "Ok");
        }

        /// <summary>
        /// Unhadled exception.
        /// </summary>
        /// <param name="ex">System.Exception</param>
        public override async void ActionUnHandledException(Exception ex)
        {
            await this.ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Information"), TranslatorManager.GetTranslation("ErrorTryAgain"), "Ok");
        }
        #endregion
    }
}
