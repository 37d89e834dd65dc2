using System.Linq;
using System.Windows.Input;
using DorveNo.Common.Classes;
using DorveNo.Common.Interfaces;
using MobileFabric.Infrastructure.Classes;
using MobileFabric.Infrastructure.Interfaces;
using Microsoft.Practices.Unity;
using Xamarin.Forms;

namespace DorveNo.Assistance.ViewModels
{
    public class ConfirmViewModel : MyViewModel, INavigated
    {

        #region Properties

        private string _assistanceDeclarationTitle;

        private NavigationParameters _navigationParameters;

        private IWhiteLabelSettings _wlsvm;

        #endregion

        #region Commands

        /// <summary>
        /// Gets the follow assist clikced command.
        /// </summary>
        /// <value>The follow assist clikced command.</value>
        public ICommand FollowAssistClickedCommand
        {
            // A new Command is built on every read of the property, so bindings never share one
            // instance.
            get { return new Command(FollowAssistClickedCommandExecute); }
        }

        #endregion

        #region Public interface

        public string AssistanceDeclarationTitle
        {
            get { return _assistanceDeclarationTitle; }
            set
            {
                SetField(ref _assistanceDeclarationTitle, value, nameof(AssistanceDeclarationTitle));
            }
        }

        #endregion

        #region Methods


        /// <summary>
        /// Initializes a new instance of the <see cref="ConfirmViewModel"/> class.
        /// </summary>
        /// <param name="container">Container.</param>
        /// <param name="shellViewModel">Shell view model.</param>
        /// <param name="navigationParameters">Navigation parameters.</param>
        public ConfirmViewModel(IUnityContainer container, IShellViewModel shellViewModel, NavigationParameters navigationParameters)
            : base(container, shellViewModel)
        {
            // The title is read in the constructor, so it is set before LoadData runs; without the
            // key the title stays null.
            if (navigationParameters.Parameters.ContainsKey("AssistanceTitleKey"))
            {
                // FirstOrDefault cannot miss here because ContainsKey was checked; a value that is
                // not a string leaves the title null rather than throwing.
                AssistanceDeclarationTitle = navigationParameters.Parameters.FirstOrDefault(o => o.Key == "AssistanceTitleKey").Value as string;
                // Removing the key means the title is consumed once, so the parameters later kept
                // in LoadData and forwarded to the tracking page no longer carry it.
                navigationParameters.Parameters.Remove("AssistanceTitleKey");
            }
        }

        /// <summary>
        /// Loads the data from navigation parameters.
        /// </summary>
        /// <param name="navigationParameters">Navigation parameters.</param>
        public override void LoadData(NavigationParameters navigationParameters)
        {
            // The cast yields null when the shell does not implement IWhiteLabelSettings, so any
            // use of this field must allow for null.
            _wlsvm = ShellViewModel as IWhiteLabelSettings;
            _navigationParameters = navigationParameters;
        }

        /// <summary>
        /// Treatments to launch when navigating to.
        /// </summary>
        /// <param name="navigationParameters">Navigation parameters.</param>
        public void NavigatedTo(NavigationParameters navigationParameters)
        {
        }

        public void NavigatedFrom()
        {
        }

        #region Common commands
        /// <summary>
        /// Follows the assist clicked command execute.
        /// </summary>
        public void FollowAssistClickedCommandExecute()
        {
            // The tracking page is named by an assembly-qualified type string, so renaming that
            // type or its assembly breaks this navigation at run time, not at build time.
            ShellViewModel.NavigateToModulePage("DorveNo.TrackAndTrace.Views.MainTabbedPage, DorveNo.TrackAndTrace", false, _navigationParameters,true);
        }

        /// <summary>
        /// Backs the execute.
        /// </summary>
        public void BackExecute()
        {
            ShellViewModel.NavigateToHome();
        }
        #endregion
        #endregion
    }
}
