/*
 * Backs the services list page, whose services are read from the white-label settings. Tapping a
 * service picks it by rank and works out a language: the translator's language first, then the
 * stored LanguageServices property. It then opens WebViewPage with that language's url and title.
 * If both sources give SystemDefault, a popup lets the user pick French or Dutch and open the page
 * once or store the choice. The popup commands act on the service kept from the last tap, so a
 * button tap must come before them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Microsoft.Practices.Unity;
using MobileFabric.Communication.Classes;
using MobileFabric.Infrastructure.Classes;
using MobileFabric.Infrastructure.Interfaces;
using DorveNo.Common.Classes;
using DorveNo.Common.Interfaces;
using DorveNo.Common.Settings;
using DorveNo.Services.Views;
using Xamarin.Forms;

namespace DorveNo.Services.ViewModels
{
    public class MainPageViewModel : MyViewModel, INavigated
    {
        #region Attributes

        /// <summary>
        /// Holds the service chosen by the last button tap; the popup commands read its url and
        /// displayText, so they depend on ButtonsCommandExecute having set it first.
        /// </summary>
        private TouringService _service;
        private List<TouringService> _list;
        /// <summary>
        /// Built once in the constructor as a copy of List's items, so assigning a new List later
        /// does not change Collection.
        /// </summary>
        private ObservableCollection<TouringService> _collection;
        /// <summary>
        /// These two flags work as a radio pair: French starts selected, and
        /// ChooseLanguageForWebViewCommandExecute always sets one true and the other false.
        /// </summary>
        private bool _isFrenchSelected;
        private bool _isDutchSelected;
        private bool _showPopup;
        #endregion

        #region Properties
        /// <summary>
        /// List of services
        /// </summary>
        public List<TouringService> List
        {
            get { return this._list; }
            set { this.SetField(ref this._list, value, "List"); }
        }
        /// <summary>
        /// Collection of services
        /// </summary>
        public ObservableCollection<TouringService> Collection
        {
            get { return this._collection; }
            set { this.SetField(ref this._collection, value, "Collection"); }
        }
        /// <summary>
        /// Property french
        /// </summary>
        public bool IsFrenchSelected
        {
            get { return this._isFrenchSelected; }
            set { this.SetField(ref this._isFrenchSelected, value, "IsFrenchSelected"); }
        }
        /// <summary>
        /// Property dutch
        /// </summary>
        public bool IsDutchSelected
        {
            get { return this._isDutchSelected; }
            set { this.SetField(ref this._isDutchSelected, value, "IsDutchSelected"); }
        }

        public bool ShowPopup
        {
            get { return this._showPopup; }
            set { this.SetField(ref this._showPopup, value, "ShowPopup"); }
        }

        /// <summary>
        /// Each command getter builds a new Command on every read, and none has a CanExecute
        /// predicate, so all of them are always enabled.
        /// </summary>
        public ICommand CancelPopupCommand
        {
            get { return new Command(this.CancelPopupExecute); }
        }
        /// <summary>
        /// Triggers the buttons
        /// </summary>
        public ICommand ButtonsCommand
        {
            get { return new Command<string>(this.ButtonsCommandExecute); }
        }
        public ICommand ChooseLanguageForWebViewCommand
        {
            get { return new Command<string>(this.ChooseLanguageForWebViewCommandExecute); }
        }
        public ICommand OnlyThisTimeButtonCommand
        {
            get { return new Command(this.OnlyThisTimeButtonCommandExecute); }
        }

        public ICommand AlwaysButtonCommand
        {
            get { return new Command(this.AlwaysButtonCommandExecute); }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="MainPageViewModel" /> class.
        /// </summary>
        /// <param name="container">Unity dependency container.</param>
        /// <param name="shellViewModel">Shell view model.</param>
        public MainPageViewModel(IUnityContainer container, IShellViewModel shellViewModel) : base(container, shellViewModel)
        {
            this._service = new TouringService();
            IsFrenchSelected = true;
            IsDutchSelected = false;
            ShowPopup = false;

            var whiteLabelSettings = container.Resolve<IShellViewModel>() as IWhiteLabelSettings;
            // A null servicesList gives an empty list, so List and Collection are never null after
            // construction.
            this.List = whiteLabelSettings.WhiteLabelSettings.services.servicesList ?? new List<TouringService>();
            this.Collection = new ObservableCollection<TouringService>(this.List);
           
        }
        #endregion

        #region Commands

        /// <summary>
        /// obj is the rank string of the tapped service, matched against each service's rank.
        /// </summary>
        private void ButtonsCommandExecute(string obj)
        {
            string url = "";
            this._service = this.List.FirstOrDefault(o => o.rank == obj);
            var language = TranslatorManager.GetLanguage();
            // SystemDefault from the translator falls back to the stored choice; for example,
            // after the user pressed Always with Dutch, the property holds Dutch and the nl url
            // opens directly without the popup.
            if (language == (int)Languages.SystemDefault)
            {
                language = (int)this.ShellViewModel.GetApplicationProperty("LanguageServices");
            }

            switch (language)
            {
                case (int)Languages.French:
                    url = this._service.url.fr;
                    NavigateToWebView(url, this._service.displayText.fr);
                    break;
                case (int)Languages.Dutch:
                    url = this._service.url.nl;
                    NavigateToWebView(url, this._service.displayText.nl);
                    break;
                // Reached only when both the translator and the stored property give
                // SystemDefault; navigation then waits for one of the popup buttons.
                case (int)Languages.SystemDefault:
                    this.ShowPopup = true;
                    break;
                // Any other language falls back to the English url and title.
                default:
                    url = this._service.url.en;
                    NavigateToWebView(url, this._service.displayText.en);
                    break;
            }

        }

        private void NavigateToWebView(string url, string displayText)
        {
            NavigationParameters navParam = new NavigationParameters();
            // These keys must match the ones WebViewPageViewModel.NavigatedTo looks for, or the
            // web page gets no url or title.
            navParam.Parameters.Add("webViewUrl", url);
            navParam.Parameters.Add("Title", displayText);
            this.ShellViewModel.NavigateToPage(typeof(WebViewPage), false, navParam, true);
        }

        private void CancelPopupExecute()
        {
            this.ShowPopup = false;
        }

        /// <summary>
        /// The comparison is ordinal and case-sensitive; any other string leaves both flags
        /// unchanged.
        /// </summary>
        private void ChooseLanguageForWebViewCommandExecute(string language)
        {
            if (language.Equals("French"))
            {
                this.IsFrenchSelected = true;
                this.IsDutchSelected = false;
            }
            else if (language.Equals("Dutch"))
            {
                this.IsFrenchSelected = false;
                this.IsDutchSelected = true;
            }
        }

        /// <summary>
        /// Navigates in the chosen language without storing it, so the next tap while the language
        /// is still SystemDefault shows the popup again.
        /// </summary>
        private void OnlyThisTimeButtonCommandExecute()
        {
            if (this.IsFrenchSelected)
            {
                NavigateToWebView(this._service.url.fr, this._service.displayText.fr);
            }
            else if (this.IsDutchSelected)
            {
                NavigateToWebView(this._service.url.nl, this._service.displayText.nl);
            }
            this.ShowPopup = false;
        }

        /// <summary>
        /// Stores the choice in memory, which ButtonsCommandExecute reads on the next tap, and in
        /// persistent storage. The save is not awaited, so navigation goes ahead without waiting
        /// for it.
        /// </summary>
        private void AlwaysButtonCommandExecute()
        {
            if (this.IsFrenchSelected)
            {
                this.ShellViewModel.SetApplicationProperty("LanguageServices", Common.Settings.Languages.French);
                this.ShellViewModel.SavePersistentPropertyAsync("LanguageServices", Common.Settings.Languages.French);
                NavigateToWebView(this._service.url.fr, this._service.displayText.fr);
            }
            else if (this.IsDutchSelected)
            {
                this.ShellViewModel.SetApplicationProperty("LanguageServices", Common.Settings.Languages.Dutch);
                this.ShellViewModel.SavePersistentPropertyAsync("LanguageServices", Common.Settings.Languages.Dutch);
                NavigateToWebView(this._service.url.nl, this._service.displayText.nl);
            }
            this.ShowPopup = false;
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
            // The error handlers only show a translated message; the service and unhandled
            // handlers ignore ex and show the same text.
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
