/*
 * Loads the appointment slots a user can book and hands the chosen slot back to the previous page.
 * The constructor reads the stored token from the shell. Inside an authorized service call, it
 * then fetches slots for the white-label origin, fills in each slot's display date and start and
 * end times, and publishes them through TimeSlots for binding. Selecting a slot stores it under
 * "SelectedAppointment" and navigates back, so the previous page receives the choice in its
 * navigation parameters.
 */
using FFImageLoading.Forms;
using Microsoft.Practices.Unity;
using MobileFabric.Communication.Classes;
using MobileFabric.Infrastructure.Classes;
using MobileFabric.Infrastructure.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using System.Windows.Input;
using DorveNo.Common.Classes;
using DorveNo.Common.Converters;
using DorveNo.Common.Interfaces;
using DorveNo.DataTransferObjects.DTO;
using DorveNo.Operations.Assistance;
using Xamarin.Forms;

namespace DorveNo.Assistance.ViewModels
{
    public class AppointmentViewModel : MyViewModel, INavigated
    {
        private string _token;
        /// <summary>
        /// Keeps the whole fetched response because the agenda's minimalDuration is needed to
        /// compute each slot's end time.
        /// </summary>
        private AppointmentSlotInfo _slots;
        private ObservableCollection<AvailableSlot> _timeSlots;

        public ObservableCollection<AvailableSlot> TimeSlots
        {
            get { return _timeSlots; }
            set { SetField(ref _timeSlots, value); }
        }
        /// <summary>
        /// Each slot tapped in the view is passed to SelectTimeSlotExecute.
        /// </summary>
        public ICommand SelectTimeSlotCommand => new Command<AvailableSlot>(SelectTimeSlotExecute);


        public AppointmentViewModel(IUnityContainer container, IShellViewModel shellViewModel)
            : base(container: container, shellViewModel: shellViewModel)
        {
            var wlsvm = this.ShellViewModel as IWhiteLabelSettings;

            _token = ShellViewModel.GetApplicationProperty("Token") as string;

            this.CallAuthorizedService(async () =>
            {
                // Captured once so that every slot is compared against the same moment when
                // choosing the today label.
                DateTime today = DateTime.Now;
                var slots = await AssistanceOperations.GetTimeSlots(_token, wlsvm.WhiteLabelSettings.global.application.origin);
                _slots = slots;

                var converter = new IWhiteLabelMultiLanguageToStringConverter();
                var today_message = converter.Convert(wlsvm.WhiteLabelSettings.assistance.confirm.agendaTodayText, null, null, null) as string;
                var dateTitle_message = converter.Convert(wlsvm.WhiteLabelSettings.assistance.confirm.agendaDateTitle, null, null, null) as string;
                foreach (var slot in (slots.availableSlots ?? new List<AvailableSlot>()))
                {
                    // The slot's date and start time are combined into one local DateTime, so
                    // formatting and minute arithmetic work on a single value.
                    var a = new DateTime(slot.date.year, slot.date.month, slot.date.day, slot.slot.start.hour, slot.slot.start.minute, slot.slot.start.second, DateTimeKind.Local);
                    slot.DisplayDate = slot.date.day == today.Day && slot.date.month == today.Month && slot.date.year == today.Year ? today_message : dateTitle_message + " " + a.ToString("dd MMMM yyyy", TranslatorManager.GetCurrentCultureInfo());
                    // Manual zero padding gives two-digit parts, so 9:05 becomes "09:05".
                    slot.DisplayHourStart = a.Hour >= 10 ? a.Hour.ToString() : "0" + a.Hour;
                    slot.DisplayHourStart += ":";
                    slot.DisplayHourStart += a.Minute >= 10 ? a.Minute.ToString() : "0" + a.Minute;

                    // The end time is the start plus the agenda's minimal duration: with 30
                    // minutes, 09:05 ends at 09:35, and 23:50 rolls over to 00:20.
                    a = a.AddMinutes(_slots.agenda.minimalDuration);
                    slot.DisplayHourEnd = a.Hour >= 10 ? a.Hour.ToString() : "0" + a.Hour;
                    slot.DisplayHourEnd += ":";
                    slot.DisplayHourEnd += a.Minute >= 10 ? a.Minute.ToString() : "0" + a.Minute;
                }

                // Assigning through the property notifies the view only after every display field
                // is set. A missing list produces an empty collection.
                TimeSlots = new ObservableCollection<AvailableSlot>(_slots.availableSlots ?? new List<AvailableSlot>());
            });


        }


        public void NavigatedFrom()
        {
        }

        public void NavigatedTo(NavigationParameters navigationParameters)
        {
        }


        public void SelectTimeSlotExecute(AvailableSlot slot)
        {
            NavigationParameters parameters = new NavigationParameters();
            parameters.Parameters.Add("SelectedAppointment", slot);
            ShellViewModel.NavigateToPrevious(parameters: parameters);
        }
    }
}
