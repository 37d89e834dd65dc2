using System;
using System.Linq;
using System.Windows.Input;
using DorveNo.Common.Classes;
using MobileFabric.Communication.Classes;
using MobileFabric.Infrastructure.Classes;
using MobileFabric.Infrastructure.Interfaces;
using Microsoft.Practices.Unity;
using Xamarin.Forms;

namespace DorveNo.Assistance.ViewModels
{
    /// <summary>
    /// Confirmed send view model.
    /// </summary>
    public class DeafMuteConfirmedSendViewModel : MyViewModel, INavigated
    {

        #region Fields
        /// <summary>
        /// Event to call in controller to Bounce the view.
        /// </summary>
        public event EventHandler BounceExecuted;
        private bool _isTTAvailable;

        private string _assistanceDeclarationTitle;

        public string AssistanceDeclarationTitle
        {
            get { return _assistanceDeclarationTitle; }
            set
            {
                SetField(ref _assistanceDeclarationTitle, value, nameof(AssistanceDeclarationTitle));
            }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DeafMuteConfirmedSendViewModel"/> class.
        /// </summary>
        /// <param name="container">Container.</param>
        /// <param name="shellViewModel">Shell view model.</param>
        public DeafMuteConfirmedSendViewModel(IUnityContainer container, IShellViewModel shellViewModel)
            : base(container, shellViewModel)
        {
        }
        #endregion

        #region Commands

        /// <summary>
        /// Gets the call command.
        /// </summary>
        /// <value>The call command.</value>
        public ICommand CallCommand
        {
            get { return new Command(CallExecute); }
        }

        /// <summary>
        /// Gets the cancel command.
        /// </summary>
        /// <value>The cancel command.</value>
        public ICommand CancelCommand
        {
            get { return new Command(CancelExecute); }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Launchs the bounce, in ordre to attract the user attention
        /// </summary>
        private void LaunchBounce()
        {
            // The timer fires every two seconds and keeps repeating while the callback returns
            // true, so the view bounces until every BounceExecuted handler is detached.
            Device.StartTimer(new TimeSpan(0, 0, 2), () =>
            {
                // With no subscriber, returning false stops the timer for good; a handler attached
                // later gets no bounce unless NavigatedTo runs again.
                if (BounceExecuted != null)
                {
                    // Passing null as the event arguments means handlers must not read from them.
                    BounceExecuted(this, null);
                    return true;
                }

                return false;
            });
        }
        /// <summary>
        /// Treatments to launch when navigating to.
        /// </summary>
        /// <param name="navigationParameters">Navigation parameters.</param>
        public void NavigatedTo(NavigationParameters navigationParameters)
        {
            if (navigationParameters.Parameters.ContainsKey("AssistanceTitleKey"))
            {
                // The lookup cannot miss after the ContainsKey check; a non-string value sets the
                // title to null.
                AssistanceDeclarationTitle = navigationParameters.Parameters.FirstOrDefault(o => o.Key == "AssistanceTitleKey").Value as string;
                // Removing the key consumes the title, so the same parameter object does not hand
                // it on again.
                navigationParameters.Parameters.Remove("AssistanceTitleKey");
            }
            // A missing key or a non-bool value yields null, which leaves _isTTAvailable at its
            // previous value, false on first entry.
            var isTTAvailable = navigationParameters.Parameters.FirstOrDefault(o => o.Key == "isTTAvailable").Value as bool?;
            if (isTTAvailable != null)
            {
                _isTTAvailable = (bool)isTTAvailable;
            }
            // Each call to NavigatedTo starts a new timer, so returning to this page while an
            // older timer is still running doubles the bounce rate.
            LaunchBounce();
        }

        /// <summary>
        /// Treatments to launch on navigating from.
        /// </summary>
        public void NavigatedFrom()
        {
        }

        /// <summary>
        /// calls the assistance.
        /// </summary>
        private void CallExecute()
        {            
            // Any exception from going home is caught and turned into a translated warning instead
            // of reaching the caller.
            try
            {
                ShellViewModel.NavigateToHome();
            }
            catch (Exception)
            {
                var title = TranslatorManager.GetTranslation("Warning");
                var message = TranslatorManager.GetTranslation("ImpossibleCallAssistance");
                ShellViewModel.ShowMessage(title, message, "Ok");
            }
        }

        /// <summary>
        /// Cancels the execute.
        /// </summary>
        public void CancelExecute()
        {
            ShellViewModel.NavigateToHome();
        }

        /// <summary>
        /// Loads the data.
        /// </summary>
        /// <param name="navigationParameters">Navigation parameters.</param>
        public override void LoadData(NavigationParameters navigationParameters)
        {
        }

        /// <summary>
        /// This is async void, so the message is shown without the caller waiting, and a failure in
        /// ShowMessage is not returned to the caller.
        /// </summary>
        public override async void ActionNoConnexionException()
        {
            await ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Warning"), TranslatorManager.GetTranslation("NoInternetConnectionMessage"), "Ok");
        }

        public override async void ActionServiceException(ServiceException ex)
        {
            // Service errors and unhandled errors show the same generic retry message, and the
            // exception itself is not shown.
            await ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Information"), TranslatorManager.GetTranslation("ErrorTryAgain"), "Ok");
        }

        public override async void ActionUnHandledException(Exception ex)
        {
            await ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Information"), TranslatorManager.GetTranslation("ErrorTryAgain"), "Ok");
        }
        #endregion
    }
}
