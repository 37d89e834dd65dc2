/*
 * Backs the practical advice page with a fixed list of six advice items. Each item gets a
 * translated title and an icon taken from the white-label settings of the shell. The constructor
 * builds the list before any navigation happens. NextScreen moves SelectedAdviceItem through that
 * list and navigates back once the last item is passed. NavigatedTo records which entry flags were
 * passed in. The overridden exception handlers show translated messages through the shell.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using MobileFabric.Infrastructure.Interfaces;
using MobileFabric.Infrastructure.Classes;
using Xamarin.Forms;
using DorveNo.Common.Classes;
using Microsoft.Practices.Unity;
using static DorveNo.Advices.ViewModels.MainPageViewModel;
using System.Collections.Generic;
using DorveNo.Common.Interfaces;
using DorveNo.Common.Converters;

namespace DorveNo.Advices.ViewModels
{
    public class MainPageViewModel : MyViewModel, INavigated
    {
        #region Private Fields

        /// <summary>
        /// Set to true by NavigatedTo when the "FromTT" key is passed.
        /// </summary>
        bool _fromTT;
        /// <summary>
        /// Set to true by NavigatedTo when the "FromMap" key is passed.
        /// </summary>
        bool _fromMap;
        /// <summary>
        /// Built once by LoadAdvice, and the list order decides the sequence NextScreen walks
        /// through.
        /// </summary>
        private ObservableCollection<AdviceItem> _adviceList;
        private AdviceItem _selectedAdviceItem;

        #endregion

        #region Public Properties

        public ObservableCollection<AdviceItem> AdviceList
        {
            get { return _adviceList; }

            set { SetField(ref _adviceList, value); }
        }

        /// <summary>
        /// Bound to the current advice; NextScreenExecute reads it and replaces it.
        /// </summary>
        public AdviceItem SelectedAdviceItem
        {
            get { return _selectedAdviceItem; }

            set { SetField(ref _selectedAdviceItem, value); }
        }

        #endregion

        #region Constructors
        public MainPageViewModel(IUnityContainer container, IShellViewModel shellViewModel)
            : base(container, shellViewModel)
        {
            // Runs before navigation, so AdviceList is already filled when the page binds to this
            // view model.
            LoadAdvice();
        }
        #endregion

        #region INavigated

        /// <summary>
        /// The flags are only ever set to true here, so a later navigation without the keys leaves
        /// earlier values in place.
        /// </summary>
        public void NavigatedTo(NavigationParameters navigationParameters)
        {
            if (navigationParameters.Parameters.ContainsKey("FromTT"))
            {
                _fromTT = true;
            }
            if (navigationParameters.Parameters.ContainsKey("FromMap"))
            {
                _fromMap = true;
            }

            // Empties the shared parameter dictionary after reading it, so the same keys are not
            // seen again on a later navigation.
            navigationParameters.Parameters.Clear();
        }

        public void NavigatedFrom()
        {
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Needs at least six entries in the white-label adviceitem array, because indices 0 to 5
        /// are read directly. Index 4 gets the guardrail title and index 5 the incident title,
        /// which differs from the order the translations are fetched in.
        /// </summary>
        private void LoadAdvice()
        {
            var whiteLabel = (ShellViewModel as IWhiteLabelSettings);
            // Each white-label icon is turned into an ImageSource by calling the converter
            // directly, with no target type, parameter or culture.
            var wlImageConverter = new WhiteLabelImageToImageSourceConverter();
            string safetyJacket = TranslatorManager.GetTranslation("AdviceSafetyJacket");
            string safetyTriangle = TranslatorManager.GetTranslation("AdviceSafetyTriangle");
            string lightsCar = TranslatorManager.GetTranslation("AdviceLightsCar");
            string rightsideCar = TranslatorManager.GetTranslation("AdviceRightSideCar");
            string declareIncident = TranslatorManager.GetTranslation("AdviceDeclareIncident");
            string behindGuardrail = TranslatorManager.GetTranslation("AdviceBehindGuardrail");

            var _adviceItemList = new List<AdviceItem>
            {
                new AdviceItem()
                {
                    Icon = ((ImageSource)wlImageConverter.Convert(whiteLabel.WhiteLabelSettings.advices.adviceitem[0].icon, null, null, null)),
                    Title = safetyJacket
                },
                new AdviceItem()
                {
                    Icon = ((ImageSource)wlImageConverter.Convert(whiteLabel.WhiteLabelSettings.advices.adviceitem[1].icon, null, null, null)),
                    Title = safetyTriangle
                },
                new AdviceItem()
                {
                    Icon = ((ImageSource)wlImageConverter.Convert(whiteLabel.WhiteLabelSettings.advices.adviceitem[2].icon, null, null, null)),
                    Title = lightsCar
                },
                new AdviceItem()
                {
                    Icon = ((ImageSource)wlImageConverter.Convert(whiteLabel.WhiteLabelSettings.advices.adviceitem[3].icon, null, null, null)),
                    Title = rightsideCar
                },
                new AdviceItem()
                {
                    Icon = ((ImageSource)wlImageConverter.Convert(whiteLabel.WhiteLabelSettings.advices.adviceitem[4].icon, null, null, null)),
                    Title = behindGuardrail
                },
                new AdviceItem()
                {
                    Icon = ((ImageSource)wlImageConverter.Convert(whiteLabel.WhiteLabelSettings.advices.adviceitem[5].icon, null, null, null)),
                    Title = declareIncident
                }
            };
            // Gives each item a back reference to this view model, so an item's bindings can reach
            // the page's commands.
            foreach (AdviceItem adviceItem in _adviceItemList)
            {
                adviceItem.ParentViewModel = this;
            }
            // Assigned through the property setter, so the change is announced to the bound view.
            AdviceList = new ObservableCollection<AdviceItem>(_adviceItemList);
        }

        #endregion

        #region Commands

        public ICommand NextScreen
        {
            // A new Command is created on each read of the property.
            get { return new Command(NextScreenExecute); }
        }

        /// <summary>
        /// With six items, a selection at index 2 moves to index 3, and a selection at index 5
        /// calls NavigateToPrevious. If nothing is selected, IndexOf returns -1, which is less than
        /// 5, so the first item becomes selected.
        /// </summary>
        private void NextScreenExecute()
        {
            var actualIndex = AdviceList.IndexOf(SelectedAdviceItem);
            if (actualIndex < AdviceList.Count - 1)
            {
                SelectedAdviceItem = AdviceList[actualIndex + 1];
            }
            else if (actualIndex == AdviceList.Count - 1)
            {
                ShellViewModel.NavigateToPrevious();
            }
        }

        public ICommand BackCommand
        {
            get { return new Command(BackExecute); }
        }

        private void BackExecute()
        {
            ShellViewModel.NavigateToPrevious();
        }

        #endregion

        #region Inherited Methods

        /// <summary>
        /// Left empty, because the list is built in the constructor.
        /// </summary>
        public override void LoadData(NavigationParameters navigationParameters)
        {
        }

        /// <summary>
        /// These handlers are async void, so nothing waits for the message box to be closed.
        /// </summary>
        public async override void ActionNoConnexionException()
        {
            await ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Warning"), TranslatorManager.GetTranslation("NoInternetConnectionMessage"), "Ok");
        }

        public async override void ActionServiceException(MobileFabric.Communication.Classes.ServiceException ex)
        {
            await ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Information"), TranslatorManager.GetTranslation("ErrorTryAgain"), "Ok");
        }

        public async override void ActionUnHandledException(Exception ex)
        {
            await ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Information"), TranslatorManager.GetTranslation("ErrorTryAgain"), "Ok");
        }

        #endregion

        #region AdviceItem Class
        /// <summary>
        /// One advice row with an icon, a title and a link back to the page's view model; each
        /// setter raises property change through SetField.
        /// </summary>
        public class AdviceItem : NotifyPropertyChangedViewModel, IParentViewModel
        {
            private ImageSource _icon;
            public ImageSource Icon
            {
                get { return _icon; }
                set { SetField(ref _icon, value); }
            }

            private string _title;
            public string Title
            {
                get { return _title; }
                set { SetField(ref _title, value); }
            }

            private BaseViewModel _parentViewModel;
            public BaseViewModel ParentViewModel
            {
                get { return _parentViewModel; }
                set { SetField(ref _parentViewModel, value); }
            }
        }
        #endregion
    }
}
