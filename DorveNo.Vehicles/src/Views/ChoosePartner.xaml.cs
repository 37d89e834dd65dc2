/*
 * Lists partners as PartnerCell items. On a tap, the page marks that cell as selected, clears the
 * other-contract choice and copies the partner's business ID, map icon and ID onto the view model.
 * Partner details are looked up by partnerId in the white-label b2b partner list. The handler is
 * attached only while the page is visible.
 */
using System.Linq;
using DorveNo.Common.Classes;
using DorveNo.Common.Interfaces;
using DorveNo.Common.Services;
using DorveNo.DataTransferObjects.DTO;
using DorveNo.Vehicles.ViewModels;
using Xamarin.Forms;

namespace DorveNo.Vehicles.Views
{
    public partial class ChoosePartner : ContentPage, MobileFabric.Infrastructure.Interfaces.IView
    {
        public MobileFabric.Infrastructure.Interfaces.IViewModel ViewModel
        {
            get
            {
                return (MobileFabric.Infrastructure.Interfaces.IViewModel)this.BindingContext;
            }
            set
            {
                this.BindingContext = value;
            }
        }

        public ChoosePartner(AddVehiclePageViewModel viewModel)
        {
            NavigationPage.SetHasNavigationBar(this, false);

            InitializeComponent();
            ViewModel = viewModel;

            if (Device.OS == TargetPlatform.iOS) {
                if (DependencyService.Get<IDisplay>().isIPhoneX)
                {
                    this.Padding = new Thickness(0, 32, 0, 20);
                }
                this.BackgroundColor = Color.FromHex((viewModel.ShellViewModel as IWhiteLabelSettings).WhiteLabelSettings.@global.backgroundColor);
            }


            // Adds the effect registered under this name to the list; Effect.Resolve gives a
            // NullEffect when no such effect is registered.
            listBrands.Effects.Add(Effect.Resolve("MyEffects.ListViewHighlightEffect"));
        }

        /// <summary>
        /// A tap marks the tapped cell as the only selected one and applies the tapped partner as
        /// the chosen partner.
        /// </summary>
        private void ListBrands_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            var VM = this.ViewModel as AddVehiclePageViewModel;
            if (((ListView)sender).SelectedItem != null)
            {
                // Every PartnerCell is updated, so only the tapped cell ends with IsSelected true;
                // ReferenceEquals compares instances, not partner IDs.
                foreach (var cell in ((ListView)sender).ItemsSource.OfType<PartnerCell>())
                    cell.IsSelected = ReferenceEquals(cell, ((ListView)sender).SelectedItem);
                // The ID is read before SelectedItem is reset, because the reset clears the item
                // this depends on and re-raises the handler with a null item.
                var partnerId = (((ListView)sender).SelectedItem as PartnerCell).PartnerId;
                ((ListView)sender).SelectedItem = null;
                VM.IsOtherContractSelected = false;
                var partner = VM._wlsvm.WhiteLabelSettings.b2b.partners.FirstOrDefault(p => p.partnerId == partnerId);
                // When no white-label partner has this ID, TbsNumber and PartnerIcon keep their
                // previous values, but PartnerSelectedId is still set.
                if (partner != null)
                {
                    VM.TbsNumber = partner.partnerBusinessId;
                    VM.PartnerIcon = partner.mapIcon;
                }   
                VM.PartnerSelectedId = partnerId;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            var avpvm = this.ViewModel as AddVehiclePageViewModel;

            listBrands.ItemSelected += ListBrands_ItemSelected;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            var avpvm = this.ViewModel as AddVehiclePageViewModel;
            listBrands.ItemSelected -= ListBrands_ItemSelected;
        }
    }
}
