/*
 * Backs a page that shows a web view for signing in and then hands the signed-in user on.
 * NavigatedTo turns the "url" navigation parameter into the bound Source. RedirectToRegister
 * stores the user and token on the shell and then opens the GDPR page. BackCommand returns to the
 * login screen. The three exception overrides turn failures into translated message boxes.
 */
using MobileFabric.Communication.Classes;
using MobileFabric.Infrastructure.Classes;
using MobileFabric.Infrastructure.Interfaces;
using Microsoft.Practices.Unity;
using System;
using System.Windows.Input;
using Xamarin.Forms;
using DorveNo.DataTransferObjects.DTO;
using DorveNo.Common.Classes;

namespace DorveNo.Onboarding.ViewModels
{
    public class ExternalLoginViewModel : MyViewModel, INavigated
    {
        ModulesManager _modulesManager;

        public ExternalLoginViewModel(IUnityContainer container,
                                      IShellViewModel shellViewModel,
                                      ModulesManager modulesManager)
            : base(container, shellViewModel)
        {
            this._modulesManager = modulesManager;
        }

        WebViewSource _source;
        public WebViewSource Source
        {
            get { return _source; }
            set { SetField(ref _source, value); }
        }

        public ICommand BackCommand
        {
            get
            {
                // Each read of the property builds a new Command around BackExecute, so bindings
                // never share one instance.
                return new Command(BackExecute);
            }
        }

        public void NavigatedTo(NavigationParameters navigationParameters)
        {
            // Without a "url" key, Source keeps whatever it held before. A value that is not a
            // string passes through the "as" cast and sets Url to null.
            if (navigationParameters.Parameters.ContainsKey("url"))
            {
                Source = new UrlWebViewSource()
                {
                    Url = navigationParameters.Parameters["url"] as string
                };
            }
        }

        public void NavigatedFrom()
        {
            
        }

        public void RedirectToRegister(LorreVikProfile user, string token)
        {
            var navParams = new NavigationParameters();

            // A null user is replaced by an empty profile, so the flag can be set and the shell
            // never receives null.
            if (user == null) user = new LorreVikProfile();
            user.IsFacebook = true;

            // The user and token are stored before the navigation below. The GDPR page goes in
            // with an empty parameter set, outside the history and as the root.
            ShellViewModel.SetUser<LorreVikProfile>(user);
            ShellViewModel.SetUserToken(token, true);
            ShellViewModel.NavigateToPage(typeof(Views.GDPRPage), addToHistory: false, navigationParameters: navParams, isRoot: true);
        }

        public void BackExecute()
        {
            ShellViewModel.NavigateToLogin();
        }

        public override void LoadData(NavigationParameters navigationParameters)
        {
           
        }

        public override async void ActionNoConnexionException()
        {
            await ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Warning"),
                                                  TranslatorManager.GetTranslation("NoInternetConnectionMessage"),
                                                  TranslatorManager.GetTranslation("Ok"));
        }

        public override async void ActionServiceException(ServiceException ex)
        {
                // The exception is not inspected, so every service failure shows the same generic
                // retry message.
                await ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Information"),
                                                 TranslatorManager.GetTranslation("ErrorTryAgain"),
                                                 TranslatorManager.GetTranslation("Ok"));
        }

        public override async void ActionUnHandledException(Exception ex)
        {
            // The checks run in order and use case-sensitive Contains. A message holding both
            // "unknown" and "OldPasswordIncorrect" shows EmailUnknown, and "Email Unknown" with a
            // capital U falls through to ErrorTryAgain.
            if (!string.IsNullOrEmpty(ex.Message) && ex.Message.Contains("unknown"))
            {
                await ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Information"),
                                                 TranslatorManager.GetTranslation("EmailUnknown"),
                                                 TranslatorManager.GetTranslation("Ok"));
            }
            else if (!string.IsNullOrEmpty(ex.Message) && ex.Message.Contains("OldPasswordIncorrect"))
            {
                await ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Information"),
                                                 TranslatorManager.GetTranslation("OldPasswordIncorrect"),
                                                 TranslatorManager.GetTranslation("Ok"));
            }
            else
            {
                await ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Information"),
                                                 TranslatorManager.GetTranslation("ErrorTryAgain"),
                                                 TranslatorManager.GetTranslation("Ok"));
            }
        }
    }
}
