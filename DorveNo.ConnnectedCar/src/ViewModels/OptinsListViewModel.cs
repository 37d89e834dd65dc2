/*
 * Backs a screen where the user accepts two opt-ins for each item in a list received through
 * navigation parameters, together with the car data they apply to. LoadData takes both values out
 * of the parameters. It then builds translated access labels for each opt-in's set flags, plus one
 * SynevelOptinInput per opt-in that pairs the car uuid with the opt-in uuid. Toggling either
 * opt-in recomputes whether all are accepted and exposes the result as OptinOpacity. The save
 * command does nothing while that opacity is still 0.5, so the opacity also serves as the enabled
 * state.
 */
using DorveNo.DataTransferObjects.DTO.Synevel;
using DorveNo.DataTransferObjects.DTO.Synevel.DtoApp;
using DorveNo.Operations.Synevel;
using MobileFabric.Infrastructure.Classes;
using MobileFabric.Infrastructure.Interfaces;
using Microsoft.Practices.Unity;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using DorveNo.Common.Classes;
using DorveNo.ConnnectedCar;
using DorveNo.DataTransferObjects.DTO;
using DorveNo.Common.Interfaces;
using DorveNo.Common;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Color = Xamarin.Forms.Color;
using Newtonsoft.Json.Linq;

namespace DorveNo.ConnnectedCar.ViewModels
{
    public class LogType
    {
        public string Text { get; set; }
        public string Type { get; set; }
    }

    public class EngineProperty
    {
        public string Property { get; set; }
        public string Value { get; set; }

    }

    public class OptinsListViewModel : MyViewModel, INavigated
    {

        #region variables

        private bool _isCallingWS;
        /// <summary>
        /// Starts at 0.5, the value SaveOptinsCommandExecute compares against exactly, and only the
        /// literals 1 and 0.5 are ever assigned afterwards.
        /// </summary>
        private double _optinOpacity = 0.5;
        private List<SynevelOptInDetail> _synevelOptIns;
        private string _termSentence;
        NavigationParameters _navigationParameters;
        protected string _identityToken;
        protected IWhiteLabelSettings _wlsvm;
        protected SynevelCarData _synevelCarData;
        /// <summary>
        /// Starts empty and is only appended to in SetTextForUI, one entry per opt-in.
        /// </summary>
        List<SynevelOptinInput> _synevelOptinInputs = new List<SynevelOptinInput>();
        #endregion
        #region Public Members

        public bool IsCallingWS
        {
            get { return _isCallingWS; }
            set { SetField(ref _isCallingWS, value); }
        }
        public double OptinOpacity
        {
            get { return _optinOpacity; }
            set { SetField(ref _optinOpacity, value); }
        }
        public List<SynevelOptInDetail> SynevelOptIns { get { return _synevelOptIns; } set { SetField(ref _synevelOptIns, value); } }
        
        public List<SynevelOptinInput> SynevelOptinInputs { get { return _synevelOptinInputs; } set { SetField(ref _synevelOptinInputs, value); } }
        public string TermSentence { get { return _termSentence; } set { SetField(ref _termSentence, value); } }

        #endregion

        #region Commands

        /// <summary>
        /// Expression-bodied command properties build a new Command on every read, so each binding
        /// gets its own instance.
        /// </summary>
        public ICommand BackCommand => new Command(BackModalExecute);
        public ICommand GoToTermsCommand => new Command(GoToTermsCommandExecute);
        private void GoToTermsCommandExecute(object obj)
        {
            NavigationParameters ParamsPage = new NavigationParameters();
            // Opens the terms module page by its assembly-qualified type name, with a SYNEVEL flag
            // in its parameters.
            ParamsPage.Parameters.Add("SYNEVEL", true);
            ShellViewModel.NavigateToModulePage("DorveNo.Terms.Views.Terms, DorveNo.Terms", true, ParamsPage);
        }
        /// <summary>
        /// Both commands take the bound opt-in item as their parameter.
        /// </summary>
        public ICommand AcceptOptin1Command => new Command<SynevelOptInDetail>(AcceptOptin1CommandExecute);
        public ICommand AcceptOptin2Command => new Command<SynevelOptInDetail>(AcceptOptin2CommandExecute);

        public ICommand SaveOptinsCommand => new Command(SaveOptinsCommandExecute);


        #endregion

        #region constructor

        public OptinsListViewModel(IUnityContainer container, IShellViewModel shellViewModel, NavigationParameters navigationParameters)
            : base(container, shellViewModel)
        {
            // The token is read once here and kept for the life of the view model.
            _identityToken = ShellViewModel.GetUserToken(true);            
        }

        #endregion

        #region LoadData
        /// <summary>
        /// Reads SynevelOptIns and SynevelCarData and removes them from the shared parameter
        /// object, so a later read of that object no longer sees them. A value of another type
        /// becomes null through the as casts. SetTextForUI runs last because it needs _wlsvm and
        /// _synevelCarData set.
        /// </summary>
        public override void LoadData(NavigationParameters navigationParameters)
        {
            // Null if the shell does not implement IWhiteLabelSettings; SetTextForUI reads the
            // translation keys through it.
            _wlsvm = (ShellViewModel as IWhiteLabelSettings);
            _navigationParameters = navigationParameters;

            if (navigationParameters.Parameters.ContainsKey("SynevelOptIns"))
            {
                SynevelOptIns = navigationParameters.Parameters["SynevelOptIns"] as List<SynevelOptInDetail>;
                navigationParameters.Parameters.Remove("SynevelOptIns");
            }
            if (navigationParameters.Parameters.ContainsKey("SynevelCarData"))
            {
                _synevelCarData = navigationParameters.Parameters["SynevelCarData"] as SynevelCarData;
                navigationParameters.Parameters.Remove("SynevelCarData");
            }
            
            SetTextForUI();
        }

        /// <summary>
        /// For each opt-in, makes sure AppAccessList exists and appends one translated label for
        /// every flag that is explicitly true; null or false flags add nothing. Example:
        /// hasLoginData true, hasCarLocation true and the rest null give two labels, login then
        /// location.
        /// </summary>
        private void SetTextForUI()
        {
            if (SynevelOptIns!=null)
            {
                foreach (var synevelOptin in SynevelOptIns)
                {
                    // An existing list is kept, so new labels go after any entries already in it.
                    if (synevelOptin.AppAccessList==null)
                    {
                        synevelOptin.AppAccessList = new List<AppAccess>();
                    }

                    if (synevelOptin.hasLoginData.HasValue)
                    {
                        if (synevelOptin.hasLoginData.Value)
                        {
                            synevelOptin.AppAccessList.Add(new AppAccess(TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.synevel.appLogin)));
                        }
                    }

                    if (synevelOptin.hasProfile.HasValue)
                    {
                        if (synevelOptin.hasProfile.Value)
                        {
                            synevelOptin.AppAccessList.Add(new AppAccess(TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.synevel.appProfile)));
                        }
                    }

                    if (synevelOptin.hasCarIdentification.HasValue)
                    {
                        if (synevelOptin.hasCarIdentification.Value)
                        {
                            synevelOptin.AppAccessList.Add(new AppAccess(TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.synevel.appCarInfo)));
                        }
                    }

                    if (synevelOptin.hasCarDiagnostics.HasValue)
                    {
                        if (synevelOptin.hasCarDiagnostics.Value)
                        {
                            synevelOptin.AppAccessList.Add(new AppAccess(TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.synevel.appCarDiagnostic)));
                        }
                    }

                    if (synevelOptin.hasCarLocation.HasValue)
                    {
                        if (synevelOptin.hasCarLocation.Value)
                        {
                            synevelOptin.AppAccessList.Add(new AppAccess(TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.synevel.appCarLocation)));
                        }
                    }

                    if (synevelOptin.hasDrivingBehavior.HasValue)
                    {
                        if (synevelOptin.hasDrivingBehavior.Value)
                        {
                            synevelOptin.AppAccessList.Add(new AppAccess(TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.synevel.appBehavior)));
                        }
                    }
                    // Assumes SynevelCarData was passed in; if it was missing, _synevelCarData is null and
                    // this line throws. Calling this method twice would also append duplicate
                    // access entries and inputs.
                    SynevelOptinInputs.Add(new SynevelOptinInput(_synevelCarData.uuid, synevelOptin.uuid));
                }
            }
            // The translated question is shown as TermSentence.
            TermSentence = TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.synevel.appQuestion);

        }



        #endregion

        #region Implementation of INavigated

        public void NavigatedTo(NavigationParameters navigationParameters)
        {


        }

        public void NavigatedFrom()
        {


        }

        #endregion

        #region commands implementation

        private void NoImeiCommandExecute(object obj)
        {
        }

        private void SaveOptinsCommandExecute(object obj)
        {
            // The exact comparison holds because only 0.5 and 1 are assigned; while any opt-in is
            // unaccepted, saving does nothing.
            if (OptinOpacity==0.5)
            {
                return;
            }
            NavigationParameters ParamsPage = new NavigationParameters();
            ParamsPage.Parameters.Add("FromSaveOptinsScreen", true);

            // Goes back with FromSaveOptinsScreen in the parameters, unlike BackModalExecute,
            // which passes none.
            ShellViewModel.NavigateToPrevious(true, ParamsPage);
        }

        public void BackModalExecute()
        {
            ShellViewModel.NavigateToPrevious(true, null, true);
        }

        #endregion

        private void AcceptOptin1CommandExecute(SynevelOptInDetail synevelOptIn)
        {
            // Toggles rather than sets, so a second tap undoes the acceptance.
            synevelOptIn.Optin1Accepted = !synevelOptIn.Optin1Accepted;
            IsAllOptinAccepted();
        }
        private void AcceptOptin2CommandExecute(SynevelOptInDetail synevelOptIn)
        {
            synevelOptIn.Optin2Accepted = !synevelOptIn.Optin2Accepted;
            IsAllOptinAccepted();
        }

        /// <summary>
        /// Sets the save button's opacity to 1 when every entry has both opt-ins accepted, and to
        /// 0.5 otherwise. An empty list counts as all accepted. SynevelOptIns must not be null.
        /// </summary>
        private bool IsAllOptinAccepted()
        {
            // Any stops at the first entry with either flag false. Example: with two opt-ins, one
            // of which has Optin2Accepted false, the result is false and the opacity becomes 0.5.
            var result = !SynevelOptIns.Any(x => x.Optin1Accepted == false || x.Optin2Accepted == false);
            if (result)
            {
                OptinOpacity = 1;
                return true;
            }
            OptinOpacity = 0.5;
            return result;
        }
    }
}
