/*
 * Shows appointment time slots bound to an AppointmentViewModel and passes a tapped slot to its
 * SelectTimeSlotCommand. It then clears the list selection so the same slot can be tapped again.
 */
using DorveNo.Assistance.ViewModels;
using MobileFabric.Infrastructure.Interfaces;
using DorveNo.Common.CustomControls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveNo.Assistance.Views
{
    public partial class AppointmentPage : GenericPage, IView
    {
        public AppointmentPage(AppointmentViewModel viewModel)
        {
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();
            this.ViewModel = viewModel;
        }

        public IViewModel ViewModel
        {
            // ViewModel is only a typed view of BindingContext; the getter cast throws if
            // BindingContext holds a non-null object that is not an IViewModel.
            get { return (IViewModel)BindingContext; }
            set { BindingContext = value; }
        }

        private void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            // Resetting SelectedItem to null below raises ItemSelected again with no selection;
            // this check makes that second event do nothing.
            if ((sender as ListView).SelectedItem != null)
            {
                (ViewModel as AppointmentViewModel).SelectTimeSlotCommand.Execute((sender as ListView).SelectedItem as DorveNo.DataTransferObjects.DTO.AvailableSlot);
                (sender as ListView).SelectedItem = null;
            }
        }
    }
}
