/*
 * Code-behind for the main assistance page. It binds a MainPageViewModel, clears the shell's
 * AssistanceMediasList application property on construction, and listens to the view model's adult
 * and children count events. Those handlers grey out and disable the matching controls at their
 * lower limits. The back button is routed to the view model.
 */
using MobileFabric.Infrastructure.Classes;
using DorveNo.Assistance.ViewModels;
using DorveNo.Common.CustomControls;
using DorveNo.Common.Interfaces;
using DorveNo.DataTransferObjects;
using DorveNo.Assistance.Views;
using DorveNo.Common.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DorveNo.Common.Converters;
using System;
using DorveNo.DataTransferObjects.DTO;

namespace DorveNo.Assistance.Views
{
    public partial class MainPage : GenericPage, MobileFabric.Infrastructure.Interfaces.IView
    {
        public MobileFabric.Infrastructure.Interfaces.IViewModel ViewModel
        {
            get => (MobileFabric.Infrastructure.Interfaces.IViewModel)this.BindingContext;
            set => this.BindingContext = value;
        }

        public MainPage(MainPageViewModel viewModel)
        {
            InitializeComponent();
            ViewModel = viewModel;
            var converter = new IWhiteLabelMultiLanguageToStringConverter();
            ((BaseViewModel)viewModel).ShellViewModel.SetApplicationProperty("AssistanceMediasList", null);
            viewModel.NbrAdultEvent += TriggerAdultTrigger;
            viewModel.NbrChildrenEvent += TriggerChildrenTrigger;
        }


        /// <summary>
        /// Runs on each NbrAdultEvent. At one adult or fewer, NbrAdult is dimmed to 0.1 opacity and
        /// both IsEnabled and Enabled are cleared; above one, all three are restored.
        /// </summary>
        private void TriggerAdultTrigger(object sender, System.EventArgs e)
        {
            if ((ViewModel as MainPageViewModel).OccupantsNumberAdults <= 1)
            {
                NbrAdult.Opacity = 0.1;
                NbrAdult.IsEnabled = false;
                NbrAdult.Enabled = false;
            }
            else
            {
                NbrAdult.Opacity = 1;
                NbrAdult.IsEnabled = true;
                NbrAdult.Enabled = true;
            }
        }

        /// <summary>
        /// Same rule for children, but the limit is zero: a count of 0 disables NbrChildren, and 1
        /// or more enables it.
        /// </summary>
        private void TriggerChildrenTrigger(object sender, System.EventArgs e)
        {
            if ((ViewModel as MainPageViewModel).OccupantsNumberChildren <= 0)
            {
                NbrChildren.Opacity = 0.1;
                NbrChildren.IsEnabled = false;
                NbrChildren.Enabled = false;
            }
            else
            {
                NbrChildren.Opacity = 1;
                NbrChildren.IsEnabled = true;
                NbrChildren.Enabled = true;
            }
        }

        /// <summary>
        /// Returning true keeps the platform from popping the page; BackExecute handles navigation.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            (ViewModel as MainPageViewModel).BackExecute();
            return true;
        }        
    }
}
