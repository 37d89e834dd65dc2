/*
 * Shows where a car's OBD dongle is fitted. LoadData takes the SynevelCarData passed in the
 * navigation parameters, picks an image and an instruction text from the white-label settings, and
 * exposes them through bindable properties for the page. With no OBD URL it falls back to the
 * white-label default dongle image and the general install text; otherwise it loads the image from
 * the URL and shows the detailed text. The back command returns to the previous page.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using FFImageLoading.Forms;
using DorveNo.Common.Classes;
using DorveNo.Common.Constants;
using DorveNo.Common.Converters;
using DorveNo.Common.Interfaces;
using DorveNo.DataTransferObjects.DTO.Synevel.DtoApp;
using MobileFabric.Infrastructure.Classes;
using MobileFabric.Infrastructure.Interfaces;
using Xamarin.Forms;

namespace DorveNo.ConnnectedCar.ViewModels
{
    public class DongleLocationViewModel : MyViewModel, INavigated
    {
        bool _isCallingWS;
        string _textLocartionDongle;
        public ImageSource _sourceObd;
        NavigationParameters _navigationParameters;
        IWhiteLabelSettings _wlsvm;
        public SynevelCarData _synevelCarData;

        public bool IsCallingWS { get { return _isCallingWS; } set { this.SetField<bool>(ref _isCallingWS, value); } }
        public string TextLocartionDongle { get { return _textLocartionDongle; } set { this.SetField<String>(ref _textLocartionDongle, value); } }
        public ImageSource SourceObd { get { return _sourceObd; } set { this.SetField<ImageSource>(ref _sourceObd, value); } }

        /// <summary>
        /// Each read of the property builds a new Command bound to BackExecute.
        /// </summary>
        public ICommand BackCommand { get { return new Command(BackExecute); } }

        public DongleLocationViewModel(Microsoft.Practices.Unity.IUnityContainer container, IShellViewModel shellViewModel, NavigationParameters navigationParameters)
            : base(container, shellViewModel)
        {
        }

        public override void LoadData(NavigationParameters navigationParameters)
        {
            _wlsvm = ShellViewModel as IWhiteLabelSettings;
            _navigationParameters = navigationParameters;

            // Without this entry nothing is set, so SourceObd and TextLocartionDongle keep their
            // previous values, null on first load.
            if (navigationParameters.Parameters.ContainsKey("SynevelCarData"))
            {
                _synevelCarData = navigationParameters.Parameters["SynevelCarData"] as SynevelCarData;
                // The entry is removed once read, so a later LoadData with the same parameters
                // object leaves the current image and text unchanged.
                navigationParameters.Parameters.Remove("SynevelCarData");

                WhiteLabelImageToImageSourceConverter whiteLabelImageToImageSourceConverter = new WhiteLabelImageToImageSourceConverter();

                // A null or empty URL both take the default branch.
                if (string.IsNullOrEmpty(_synevelCarData.obdUrl))
                {
                    SourceObd = whiteLabelImageToImageSourceConverter.Convert(_wlsvm.WhiteLabelSettings.synevel.dongleDefaultImage, null, null, null) as ImageSource;
                    TextLocartionDongle = TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.synevel.dongleInstallGeneral);
                }
                else
                {
                    // Every ".svgz" in the URL becomes ".png", e.g. ".../obd.svgz" turns into
                    // ".../obd.png", and the rewritten URL is written back onto the car data
                    // object itself, not just used locally.
                    _synevelCarData.obdUrl = _synevelCarData.obdUrl.Replace(".svgz", ".png");
                    // new Uri throws if the rewritten string is not an absolute URI.
                    SourceObd = ImageSource.FromUri(new Uri(_synevelCarData.obdUrl));
                    TextLocartionDongle = TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.synevel.dongleInstallDetail);
                }
            }
        }

        public void NavigatedTo(NavigationParameters navigationParameters)
        {
        }

        public void NavigatedFrom()
        {
        }

        public void BackExecute()
        {
            this.ShellViewModel.NavigateToPrevious(true);
        }

    }
}
