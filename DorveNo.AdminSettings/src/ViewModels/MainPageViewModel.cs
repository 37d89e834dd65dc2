/*
 * Drives the skin chooser on the admin page. NavigatedTo loads the skins from the user profile and
 * picks the one flagged IsSelected, and SelectItemExecute moves that flag to the tapped skin.
 * ValidateExecute fetches white-label resources from the selected skin's Source, applies them
 * through the shell and saves the skin as an application property. IsEnabled serves as a busy
 * flag, so that only one validation runs at a time.
 */
using Microsoft.Practices.Unity;
using MobileFabric.Communication.Classes;
using MobileFabric.Infrastructure.Classes;
using MobileFabric.Infrastructure.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using DorveNo.Common.Classes;
using DorveNo.Common.Interfaces;
using DorveNo.DataTransferObjects.DTO;
using DorveNo.Operations.WhiteLabel;
using Xamarin.Forms;

namespace DorveNo.AdminSettings.ViewModels
{
    public class MainPageViewModel : MyViewModel, INavigated
    {

        #region Private attributes
        private bool _isEnabled;
        private List<Skin> _skins;
        private Skin _selectedSkin;

        #endregion

        #region Public attributes

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { SetField(ref _isEnabled, value); }
        }

        public List<Skin> Skins
        {
            get { return _skins; }
            set { SetField(ref _skins, value); }
        }

        public Skin SelectedSkin
        {
            get { return _selectedSkin; }
            set { SetField(ref _selectedSkin, value); }
        }

        #endregion

        #region ICommand Objects

        public ICommand ValidateCommand
        {
            get
            {
                // Each read builds a new Command around ValidateExecute.
                return new Command(ValidateExecute);
            }
        }

        public ICommand SelectItemCommand
        {
            get
            {
                return new Command<Skin>(SelectItemExecute);
            }
        }
        #endregion

        #region Constructor

        public MainPageViewModel(IUnityContainer container, IShellViewModel shellViewModel)
            : base(container, shellViewModel)
        {
            // Starts enabled so that the first validation is allowed to run.
            this.IsEnabled = true;
        }

        #endregion

        #region Public Methods

        public void SelectItemExecute(Skin selectedSkin)
        {
            // Tapping the skin that is already selected (same Id) does nothing, and the first tap
            // works even when nothing is selected yet.
            if (this.SelectedSkin == null || selectedSkin.Id != this.SelectedSkin.Id)
            {
                this.ResetSkins();

                // The skin is matched by Id rather than by reference, so the flag is set on the
                // list's own entry. For example, with Id 2 selected and Id 5 tapped, every flag is
                // cleared and then only Id 5 is set.
                var selectedSkinFroListe = this.Skins.FirstOrDefault(o => o.Id == selectedSkin.Id);
                selectedSkinFroListe.IsSelected = true;

                this.SelectedSkin = selectedSkin;

            }
        }

        public void ResetSkins()
        {
            // Needs Skins to be set, which NavigatedTo does.
            foreach (var skin in this.Skins)
            {
                skin.IsSelected = false;
            }
        }

        public async void ValidateExecute()
        {
            // A call made while an earlier validation is still running returns at once.
            if (this.IsEnabled == false)
                return;

            this.IsEnabled = false;

            this.CallAuthorizedService(async () =>
            {
                // Uses the skin saved by SelectItemExecute or NavigatedTo, so a skin must be
                // selected before validating.
                var whiteLabelSettingsFromSkin = await WhiteLabelOperations.GetResourcesFromSkinAsync(this.SelectedSkin.Source);

                (this.ShellViewModel as IWhiteLabelSettings).ChangeSkin(whiteLabelSettingsFromSkin);

                this.ShellViewModel.SetApplicationProperty("Skin", this.SelectedSkin);

                // IsEnabled is set back to true on success here and in the error callback below,
                // so the button is never left disabled.
                this.IsEnabled = true;

            }, true, true, ex =>
            {
                ShellViewModel.ShowMessage("Error", "An error occured when applying the skin, please check the JSON structure", "Ok");
                this.IsEnabled = true;
            });
        }

        #endregion

        #region Abstract methods

        /// <summary>
        /// These overrides do nothing, so these exceptions get no page-specific handling here.
        /// </summary>
        public override void ActionNoConnexionException()
        {

        }

        public override void ActionServiceException(ServiceException ex)
        {

        }

        public override void ActionUnHandledException(Exception ex)
        {

        }
        #endregion

        public override void LoadData(NavigationParameters navigationParameters)
        { }

        #region INavigated
        public void NavigatedFrom()
        { }

        public void NavigatedTo(NavigationParameters navigationParameters)
        {
            var profile = this.ShellViewModel.GetUser<LorreVikProfile>();

            // Skins refers to the profile's own list, so changes to IsSelected change the
            // profile's Skin objects.
            this.Skins = profile.Skins;
            // SelectedSkin is null when no skin in the profile is flagged.
            this.SelectedSkin = this.Skins.FirstOrDefault(o => o.IsSelected);
        }
        #endregion
    }
}
