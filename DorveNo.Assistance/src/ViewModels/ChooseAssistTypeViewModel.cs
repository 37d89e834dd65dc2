/*
 * Backs the screen where a user picks immediate assistance or a scheduled appointment, then either
 * dials the assistance number or asks to be called back. The constructor reads white-label
 * settings and navigation parameters, LoadData fetches time slots and preselects the first one,
 * and NavigatedTo receives the prospect record, any appointment picked elsewhere, and trims the
 * page stack. CallExecute posts the assistance request, uploads stored media and then dials
 * through ContinueAfterCallAssistance, while CallMeBackExecute fills the prospect and hands it to
 * WaitingScreen. These share _infoProspect, _slots, _token and SelectedAppointment, so NavigatedTo
 * must have stored a prospect before either action runs.
 */
using MobileFabric.Communication.Classes;
using MobileFabric.Infrastructure.Classes;
using MobileFabric.Infrastructure.Interfaces;
using Microsoft.Practices.Unity;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using DorveNo.Assistance.Views;
using DorveNo.Common.Classes;
using DorveNo.Common.Classes.Wizard;
using DorveNo.Common.Converters;
using DorveNo.Common.Interfaces;
using DorveNo.Common.Services;
using DorveNo.DataTransferObjects.DTO;
using DorveNo.Operations.Assistance;
using Xamarin.Forms;
using Xamarin.Essentials;
using Microsoft.AppCenter.Analytics;

namespace DorveNo.Assistance.ViewModels
{
    public class ChooseAssistTypeViewModel : MyViewModel, INavigated
    {
        /// <summary>
        /// Time slots and agenda returned by the server; stays null until LoadData's service call
        /// completes, and SetAppointmentDisplayDate and AddSlots both read its agenda duration.
        /// </summary>
        private AppointmentSlotInfo _slots;
        /// <summary>
        /// Number dialled by ContinueAfterCallAssistance unless the VIP rule replaces it; read once
        /// in the constructor.
        /// </summary>
        private string _phoneNumber;
        private PhoneNumber _myPhoneNumber;
        /// <summary>
        /// Set only from a boolean "isTTAvailable" navigation parameter; it decides whether the
        /// follow-up dialog appears after dialling.
        /// </summary>
        private bool _isTTAvailable;
        /// <summary>
        /// Prospect record received in NavigatedTo; both actions mutate it (cause fields,
        /// appointment slots) before sending or forwarding it.
        /// </summary>
        private CallProspectGeoLocalized _infoProspect;
        private string _token;
        /// <summary>
        /// White-label settings view of the shell, assigned in the constructor and again in
        /// LoadData.
        /// </summary>
        private IWhiteLabelSettings _wlsvm;
        private IWhiteLabelMultiLanguageToStringConverter _labelConverter;
        private Color _scheduleAppointmentTextColor;
        private Color _immediateAssistanceTextColor;
        private string _timeCall;
        private AvailableSlot _selectedAppointment;
        private PaviCode _paviCode;
        private bool _isDigitalIntake;
        private bool _isScheduleAppointment;
        private bool _isScheduleAppointmentCustomized;
        private bool _isShowingAppointment;
        private string _timeCallMeBack;
        private string _explainText;
        private string _explainText1;
        private string _explainText2;
        private string _explainText3;
        private bool _isCallingMeBack;
        private string _assistanceDeclarationTitle;
        /// <summary>
        /// Built in NavigatedTo from the prospect and forwarded unchanged to WaitingScreen.
        /// </summary>
        private SmartCallSaving _smartCallSaving;

        public Color ScheduleAppointmentTextColor
        {
            get => _scheduleAppointmentTextColor;
            set => SetField(ref _scheduleAppointmentTextColor, value);
        }

        public Color ImmediateAssistanceTextColor
        {
            get => _immediateAssistanceTextColor;
            set => SetField(ref _immediateAssistanceTextColor, value);
        }

        public string TimeCall
        {
            get => _timeCall;
            set => SetField(ref _timeCall, value);
        }

        public AvailableSlot SelectedAppointment
        {
            get => _selectedAppointment;
            set => SetField(ref _selectedAppointment, value);
        }

        public PaviCode PaviCode
        {
            get => _paviCode;
            set => SetField(ref _paviCode, value);
        }

        public bool IsDigitalIntake
        {
            get => _isDigitalIntake;
            set => SetField(ref _isDigitalIntake, value);
        }

        /// <summary>
        /// Chooses the request type: when true and a slot is loaded, the selected slot is attached
        /// to the request; otherwise the request goes out without slots.
        /// </summary>
        public bool IsScheduleAppointment
        {
            get => _isScheduleAppointment;
            set => SetField(ref _isScheduleAppointment, value);
        }

        /// <summary>
        /// True only when the appointment came in through navigation parameters rather than
        /// LoadData's default; it selects the analytics label in CallMeBackExecute.
        /// </summary>
        public bool IsScheduleAppointmentCustomized
        {
            get => _isScheduleAppointmentCustomized;
            set => SetField(ref _isScheduleAppointmentCustomized, value);
        }

        public bool IsShowingAppointment
        {
            get => _isShowingAppointment;
            set => SetField(ref _isShowingAppointment, value);
        }

        public string TimeCallMeBack
        {
            get => _timeCallMeBack;
            set => SetField(ref _timeCallMeBack, value);
        }

        public string ExplainText
        {
            get => _explainText;
            set => SetField(ref _explainText, value);
        }

        public string ExplainText1
        {
            get => _explainText1;
            set => SetField(ref _explainText1, value);
        }

        public string ExplainText2
        {
            get => _explainText2;
            set => SetField(ref _explainText2, value);
        }

        public string ExplainText3
        {
            get => _explainText3;
            set => SetField(ref _explainText3, value);
        }

        public bool IsCallingMeBack
        {
            get => _isCallingMeBack;
            set => SetField(ref _isCallingMeBack, value);
        }

        public string AssistanceDeclarationTitle
        {
            get => _assistanceDeclarationTitle;
            set => SetField(ref _assistanceDeclarationTitle, value);
        }

        /// <summary>
        /// Each read of a command property builds a new Command around the matching method.
        /// </summary>
        public ICommand CallCommand => new Command(CallExecute);
        public ICommand EditAppointmentCommand => new Command(EditAppointmentExecute);
        public ICommand CallMeBackCommand => new Command(CallMeBackExecute);
        public ICommand CancelCommand => new Command(CancelExecute);
        public ICommand SelectImmediateAssistanceCommand => new Command(SelectImmediateAssistanceExecute);
        public ICommand SelectScheduledAppointmentCommand => new Command(SelectScheduledAppointmentExecute);

        public ChooseAssistTypeViewModel(IUnityContainer container, IShellViewModel shellViewModel,
            NavigationParameters navigationParameters) : base(container, shellViewModel)
        {
            _wlsvm = ShellViewModel as IWhiteLabelSettings;
            _phoneNumber = (ShellViewModel as IWhiteLabelSettings).WhiteLabelSettings.global.application.callNumber;

            ShellViewModel.GetApplicationProperty("MapCenter");

            // If the settings enable neither a direct call nor a call-back, both are switched on,
            // so at least one option is available.
            if (!_wlsvm.WhiteLabelSettings.global.options.call && !_wlsvm.WhiteLabelSettings.global.options.callBack)
            {
                _wlsvm.WhiteLabelSettings.global.options.call = true;
                _wlsvm.WhiteLabelSettings.global.options.callBack = true;
            }

            _labelConverter = new IWhiteLabelMultiLanguageToStringConverter();

            // Defaults to the scheduled-appointment choice when any part of the settings chain is
            // null or the flag is absent.
            IsScheduleAppointment = _wlsvm?.WhiteLabelSettings?.assistance?.confirm?.agendaScheduledAppointmentSelected ?? true;

            // The selected colour goes to the active choice and the unselected colour to the
            // other; the Select commands later swap them the same way.
            if (IsScheduleAppointment)
            {
                ScheduleAppointmentTextColor = Color.FromHex(_wlsvm.WhiteLabelSettings.assistance.checkBox.selectedTextColor);
                ImmediateAssistanceTextColor = Color.FromHex(_wlsvm.WhiteLabelSettings.assistance.checkBox.unselectedTextColor);
            }
            else
            {
                ImmediateAssistanceTextColor = Color.FromHex(_wlsvm.WhiteLabelSettings.assistance.checkBox.selectedTextColor);
                ScheduleAppointmentTextColor = Color.FromHex(_wlsvm.WhiteLabelSettings.assistance.checkBox.unselectedTextColor);
            }

            if (navigationParameters.Parameters.ContainsKey("IsDigitalIntakeKey"))
            {
                IsDigitalIntake = (bool)navigationParameters.Parameters["IsDigitalIntakeKey"];
            }

            if (navigationParameters.Parameters.ContainsKey("PaviCodeKey"))
            {
                PaviCode = (PaviCode)navigationParameters.Parameters["PaviCodeKey"];
            }

            if (navigationParameters.Parameters.ContainsKey("AssistanceTitleKey"))
            {
                // The title is read as a string; a value of another type yields null.
                AssistanceDeclarationTitle = navigationParameters.Parameters.FirstOrDefault(o => o.Key == "AssistanceTitleKey").Value as string;

                // Removing the key from the passed parameters object means later code reading that
                // same object no longer finds the title.
                navigationParameters.Parameters.Remove("AssistanceTitleKey");
            }
        }

        public override void LoadData(NavigationParameters navigationParameters)
        {
            _wlsvm = ShellViewModel as IWhiteLabelSettings;

            // When scheduled appointments are disabled, no slots are fetched and _slots stays
            // null. AddSlots reads _slots.agenda, so it runs only when slots and a chosen
            // appointment exist; otherwise the request goes out as immediate assistance.
            if (!_wlsvm.WhiteLabelSettings.global.options.scheduleAppointment)
            {
                IsShowingAppointment = false;

                return;
            }

            // The token is kept for the slot request, PostAssistance, the abroad lookup and the
            // call-back navigation.
            _token = ShellViewModel.GetApplicationProperty("Token") as string;

            CallAuthorizedService(async () =>
            {
                _slots = await AssistanceOperations.GetTimeSlots(_token, _wlsvm.WhiteLabelSettings.global.application.origin);

                // The first available slot becomes the default appointment; an empty or null slot
                // list hides the appointment section.
                var availableSlot = _slots.availableSlots?.FirstOrDefault();

                if (availableSlot == null)
                {
                    IsShowingAppointment = false;

                    return;
                }

                IsShowingAppointment = true;

                // _slots is already assigned at this point, which SetAppointmentDisplayDate needs
                // for the end time.
                SelectedAppointment = SetAppointmentDisplayDate(availableSlot);
            }, true, true);
        }

        public void NavigatedTo(NavigationParameters navigationParameters)
        {
            // Non-boolean or absent values leave the previous flag unchanged.
            if (navigationParameters.Parameters.FirstOrDefault(o => o.Key == "isTTAvailable").Value is bool ttAvailable)
            {
                _isTTAvailable = ttAvailable;
            }

            if (navigationParameters.Parameters.ContainsKey("InfoProspect"))
            {
                _infoProspect = navigationParameters.Parameters["InfoProspect"] as CallProspectGeoLocalized;
                // Clearing the cause fields means a cause is sent only when CallMeBackExecute
                // copies one from PaviCode.
                _infoProspect.cause = string.Empty;
                _infoProspect.causeType = string.Empty;
                _infoProspect.causeDescription = string.Empty;

                _smartCallSaving = new SmartCallSaving
                {
                    AppGUID = (ShellViewModel as IWhiteLabelSettings).WhiteLabelSettings.global.application.appGuid,
                    Phone = _infoProspect.phoneNumber.number,
                    business_id = _infoProspect.businessId,
                    language = _infoProspect.prospect.preferredLanguageEnum,
                    call_context = _infoProspect.callContext,
                    deaf_mute = _infoProspect.deafMute
                };
            }

            if (navigationParameters.Parameters.ContainsKey("SelectedAppointment"))
            {
                // An appointment passed in replaces the LoadData default and is labelled with the
                // same display text format.
                SelectedAppointment = SetAppointmentDisplayDate(navigationParameters.Parameters["SelectedAppointment"] as AvailableSlot);

                IsScheduleAppointmentCustomized = true;
            }

            var isFromPhoneNumberCheck = false;

            if (navigationParameters.Parameters.FirstOrDefault(o => o.Key == "FromPhoneNumberCheck").Value is bool isFrom)
            {
                isFromPhoneNumberCheck = isFrom;
            }

            // Only a verified phone number reached from the phone number check triggers the stack
            // trim.
            if (_infoProspect != null && _infoProspect.phoneNumber.isVerified == 1 && isFromPhoneNumberCheck)
            {
                try
                {
                    // With at least three pages, the one just below the current page is removed
                    // from both the platform navigation stack and the manager's list, keeping them
                    // aligned; for pages [A, B, C] with C current, B is removed, so going back
                    // from C lands on A. Failures are ignored.
                    if (ShellViewModel.PagesManager.Pages.Count >= 3)
                    {
                        ShellViewModel.PagesManager.NavigationPage.Navigation.RemovePage(ShellViewModel.PagesManager.Pages[ShellViewModel.PagesManager.Pages.Count - 2]);
                        ShellViewModel.PagesManager.Pages.RemoveAt(ShellViewModel.PagesManager.Pages.Count - 2);
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        public void NavigatedFrom()
        {
        }

        private void CallExecute()
        {
            CallAuthorizedService(async () =>
            {
                var isCallAvailable = true;

                try
                {
                    // Defaults to not abroad when the "IsAbroad" property is missing or not a
                    // boolean.
                    var isAbroad = false;

                    if (ShellViewModel.ApplicationProperties.ContainsKey("IsAbroad"))
                    {
                        if (ShellViewModel.GetApplicationProperty("IsAbroad") is bool isAbr)
                        {
                            isAbroad = isAbr;
                        }
                    }

                    var title = _labelConverter.Convert((ShellViewModel as IWhiteLabelSettings).WhiteLabelSettings.assistance.popup.title, null, null, null) as string;
                    var message = _labelConverter.Convert((ShellViewModel as IWhiteLabelSettings).WhiteLabelSettings.global.generalText.callsDeactivated, null, null, null) as string;

                    // Two settings gate calls: one for users abroad, one for users at home; either
                    // blocked case shows the same "calls deactivated" message and clears
                    // isCallAvailable so the finally block skips dialling.
                    if (isAbroad && !(ShellViewModel as IWhiteLabelSettings).WhiteLabelSettings.global.options.callsFromAbroad)
                    {
                        isCallAvailable = false;

                        await ShellViewModel.ShowMessage(title, message, "Ok");

                        return;
                    }

                    if (!isAbroad && !(ShellViewModel as IWhiteLabelSettings).WhiteLabelSettings.global.options.callsFromBelgium)
                    {
                        isCallAvailable = false;

                        await ShellViewModel.ShowMessage(title, message, "Ok");

                        return;
                    }

                    // Slots are attached only when scheduling is chosen, an appointment is
                    // selected and slot data was loaded, because AddSlots reads all three.
                    if (IsScheduleAppointment && SelectedAppointment != null && _slots != null)
                    {
                        _infoProspect.appointmentSlots = AddSlots();
                    }
                    else
                    {
                        _infoProspect.appointmentSlots = null;
                    }

                    // The returned smart call id links the uploaded media to this request.
                    var smartCallId = await AssistanceOperations.PostAssistance(_infoProspect, _token);

                    // Images
                    await SendImages(smartCallId);
                }
                catch
                {
                }
                finally
                {
                    // Once calls are allowed, dialling proceeds even if posting the request or
                    // uploading media threw, since the catch block above swallows those errors.
                    if (isCallAvailable)
                    {
                        ContinueAfterCallAssistance();
                    }
                }

            }, true, true, null, () =>
            {
                // The last callback given to CallAuthorizedService also runs the dialling step.
                ContinueAfterCallAssistance();
            });
        }

        private void CallMeBackExecute()
        {
            // Raised for the duration of the method and lowered in finally, so it returns to false
            // even when a step throws.
            IsCallingMeBack = true;

            try
            {
                // The analytics label records which path was taken: ScheduledCustom for an
                // appointment passed through navigation, ScheduledDefault for the LoadData slot,
                // Immediate when no slots are attached.
                if (IsScheduleAppointment && SelectedAppointment != null && _slots != null)
                {
                    _infoProspect.appointmentSlots = AddSlots();

                    if (IsScheduleAppointmentCustomized)
                    {
                        DependencyService.Get<IGoogleAnalyticsService>().TrackEvent("Assistance", "AppointmentType", "ScheduledCustom", "TrackAppointment");
                    }
                    else
                    {
                        DependencyService.Get<IGoogleAnalyticsService>().TrackEvent("Assistance", "AppointmentType", "ScheduledDefault", "TrackAppointment");
                    }
                }
                else
                {
                    _infoProspect.appointmentSlots = null;

                    DependencyService.Get<IGoogleAnalyticsService>().TrackEvent("Assistance", "AppointmentType", "Immediate", "TrackAppointment");
                }

                // When there is no PaviCode, the text "null" is forwarded rather than a null
                // reference.
                var paviCodeStr = "null";

                if (PaviCode != null)
                {
                    // Copies the cause fields that NavigatedTo cleared, so the forwarded prospect
                    // carries this cause.
                    _infoProspect.cause = PaviCode.cause;
                    _infoProspect.causeType = PaviCode.causeType;
                    _infoProspect.causeDescription = PaviCode.causeDescription;

                    paviCodeStr = JsonConvert.SerializeObject(PaviCode);
                }

                // WaitingScreen receives the prospect, cause JSON, intake flag, title, call-saving
                // record and token under these keys.
                var nav = new NavigationParameters();

                nav.Parameters.Add("InfoProspect", _infoProspect);
                nav.Parameters.Add("PaviCodeStrKey", paviCodeStr);
                nav.Parameters.Add("IsDigitalIntakeKey", IsDigitalIntake);
                nav.Parameters.Add("AssistanceTitleKey", AssistanceDeclarationTitle);
                nav.Parameters.Add("SmartCallSavingKey", _smartCallSaving);
                nav.Parameters.Add("Token", _token);

                ShellViewModel.NavigateToPage(typeof(WaitingScreen), false, nav);
            }
            finally
            {
                IsCallingMeBack = false;
            }
        }

        private async void ContinueAfterCallAssistance()
        {
            // Builds a tel: URI from the configured number; when the showVip option is on and the
            // vehicle is flagged VIP, the vehicle's VIP number is used instead.
            var phoneNumber = "tel:" + _phoneNumber;

            if ((ShellViewModel as IWhiteLabelSettings).WhiteLabelSettings.global.options.showVip && _infoProspect.vehicle.Vip)
            {
                phoneNumber = "tel:" + _infoProspect.vehicle.VipNumber;
            }

            var isAbroad = false;
            try
            {
                if (ShellViewModel.ApplicationProperties.ContainsKey("IsAbroad"))
                {
                    if (ShellViewModel.GetApplicationProperty("IsAbroad") is bool isAbr)
                    {
                        isAbroad = isAbr;
                    }
                }

                // Opening the tel: URI hands the number to the device dialer; any exception from
                // here on shows the "impossible call" warning.
                Device.OpenUri(new Uri(phoneNumber));
                var isTester = false;
                if (ShellViewModel.GetApplicationProperty("IsTester") is bool isTest)
                {
                    isTester = isTest;
                }
                // The follow-up dialog appears only when the TT flag from navigation is set or the
                // "IsTester" property is true.
                if (_isTTAvailable || isTester)
                {
                    var message = _labelConverter.Convert((ShellViewModel as IWhiteLabelSettings).WhiteLabelSettings.assistance.popup.text,
                      null, null, null) as string;

                    var title = _labelConverter.Convert((ShellViewModel as IWhiteLabelSettings).WhiteLabelSettings.assistance.popup.title,
                        null, null, null) as string;


                    var confirmText = TranslatorManager.GetTranslation("Yes");
                    var cancelText = TranslatorManager.GetTranslation("No");

                    ShellViewModel.ShowOkCancelDialog(title, message ,confirmText, cancelText, async () =>
                    {

                        
                        // Confirming at home marks TT as active and returns to the home page;
                        // confirming abroad first looks up an identifier for this phone number and
                        // origin.
                        if (isAbroad == false)
                        {
                            ShellViewModel.SetApplicationProperty("IsTTActive", true);
                            ShellViewModel.NavigateToHome();
                        }
                        else
                        {
                            var ciddos = await AssistanceOperations.GetCiddosWith401Case(_token, _infoProspect.phoneNumber.number, (ShellViewModel as IWhiteLabelSettings).WhiteLabelSettings.global.application.origin);
                            // With no identifier the generic abroad tracking text is shown;
                            // otherwise the identifier is inserted into the formatted text.
                            if (string.IsNullOrEmpty(ciddos))
                            {
                                message = TranslatorManager.GetTranslation("AbroadCallTrackingInformation");

                            }
                            else
                            {
                                message = string.Format(TranslatorManager.GetTranslation("AbroadCallTrackingInformationWithCidDos"), ciddos);
                            }


                            await ShellViewModel.ShowMessage(title, message, "Ok");
                            ShellViewModel.NavigateToHome();




                        }
                    });


                }
                
            }
            catch (Exception e)
            {
                var t = e;
                var title = TranslatorManager.GetTranslation("Warning");
                var message = TranslatorManager.GetTranslation("ImpossibleCallAssistance");

                await ShellViewModel.ShowMessage(title, message, "Ok");
            }
        }

        private List<Slot> AddSlots()
        {
            // Combines the appointment date with the slot start time as local time; an invalid
            // component makes the DateTime constructor throw, which CallExecute swallows and
            // CallMeBackExecute does not catch.
            var startDate = new DateTime(SelectedAppointment.date.year,
                SelectedAppointment.date.month, SelectedAppointment.date.day, SelectedAppointment.slot.start.hour,
                SelectedAppointment.slot.start.minute, SelectedAppointment.slot.start.second, DateTimeKind.Local);
            // Rewrites the slot start so it carries the full date as well as the time.
            SelectedAppointment.slot.start = new Date
            {
                year = startDate.Year,
                month = startDate.Month,
                day = startDate.Day,
                hour = startDate.Hour,
                minute = startDate.Minute,
                second = startDate.Second
            };


            // The end is the start plus the agenda's minimal duration: a 09:30 start with 30
            // minutes gives a 10:00 end.
            var endDate = startDate.AddMinutes(_slots.agenda.minimalDuration);
            // The end takes its day, month and year from the appointment date and only its time
            // from endDate.
            SelectedAppointment.slot.end = new Date
            {
                year = SelectedAppointment.date.year,
                month = SelectedAppointment.date.month,
                day = SelectedAppointment.date.day,
                hour = endDate.Hour,
                minute = endDate.Minute,
                second = endDate.Second
            };

            // Returns a one-element list holding the same slot object that SelectedAppointment
            // references, so the changes above are visible through both.
            return new List<Slot>
            {
                SelectedAppointment.slot
            };
        }

        private async Task SendImages(string smartCallId, string cidos = null)
        {
            var deviceId = DependencyService.Get<IPlatformSpecificUtils>().GetDeviceId();
            // Loads the stored list of media file ids, blocking on the result.
            var assistanceMedias = ShellViewModel.LoadPersistentPropertyAsync<List<long>>("AssistanceMedias").Result;

            var media = new SmartCallMediaUploadInfo
            {
                AppGuid = (ShellViewModel as IWhiteLabelSettings).WhiteLabelSettings.global.application.appGuid,
                DeviceId = deviceId,
                FileIds = assistanceMedias
            };

            // The smart call id and the identifier are set only when provided; CallExecute passes
            // only the smart call id.
            if (smartCallId != null)
            {
                media.SmartCallId = smartCallId;
            }

            if (cidos != null)
            {
                media.Ciddos = cidos;
            }

            await AssistanceOperations.SendImages(media, ShellViewModel.GetUserToken());

            // After the upload, the device id and smart call id are saved both persistently and as
            // application properties.
            ShellViewModel.SavePersistentPropertyAsync("DeviceId", deviceId);
            ShellViewModel.SavePersistentPropertyAsync("SmartCallId", smartCallId);
            ShellViewModel.SetApplicationProperty("DeviceId", deviceId);
            ShellViewModel.SetApplicationProperty("SmartCallId", smartCallId);
        }

        public void CancelExecute()
        {
            ShellViewModel.NavigateToHome();
        }

        public void EditAppointmentExecute()
        {
            // Editing is allowed only while the scheduled option is selected.
            if (!IsScheduleAppointment)
            {
                return;
            }

            ShellViewModel.NavigateToPage(typeof(AppointmentPage), false);
        }

        public void SelectImmediateAssistanceExecute()
        {
            // Does nothing if immediate assistance is already selected; otherwise it switches the
            // choice and swaps the two text colours.
            if (!IsScheduleAppointment)
            {
                return;
            }

            IsScheduleAppointment = false;

            ImmediateAssistanceTextColor = Color.FromHex(_wlsvm.WhiteLabelSettings.assistance.checkBox.selectedTextColor);
            ScheduleAppointmentTextColor = Color.FromHex(_wlsvm.WhiteLabelSettings.assistance.checkBox.unselectedTextColor);
        }

        private void SelectScheduledAppointmentExecute()
        {
            // Mirror of SelectImmediateAssistanceExecute: does nothing if scheduling is already
            // selected, otherwise selects it and swaps the colours back.
            if (IsScheduleAppointment)
            {
                return;
            }

            IsScheduleAppointment = true;

            ScheduleAppointmentTextColor = Color.FromHex(_wlsvm.WhiteLabelSettings.assistance.checkBox.selectedTextColor);
            ImmediateAssistanceTextColor = Color.FromHex(_wlsvm.WhiteLabelSettings.assistance.checkBox.unselectedTextColor);
        }

        /// <summary>
        /// Writes a label into the slot's DisplayDate and returns the same object; _slots must be
        /// loaded, since the end time uses its agenda duration.
        /// </summary>
        private AvailableSlot SetAppointmentDisplayDate(AvailableSlot s)
        {
            var now = DateTime.Now;

            _labelConverter = new IWhiteLabelMultiLanguageToStringConverter();

            var agendaTodayText = _labelConverter.Convert(_wlsvm.WhiteLabelSettings.assistance.confirm.agendaTodayText, null, null, null) as string;
            var agendaDateTitle = _labelConverter.Convert(_wlsvm.WhiteLabelSettings.assistance.confirm.agendaDateTitle, null, null, null) as string;

            var startDateSlot = new DateTime(s.date.year, s.date.month, s.date.day,
                s.slot.start.hour, s.slot.start.minute, s.slot.start.second, DateTimeKind.Local);

            // A slot on the device's current local date shows the configured "today" text; any
            // other date shows the date title followed by day, full month name and year in the
            // current translation culture.
            if (s.date.day == now.Day && s.date.month == now.Month && s.date.year == now.Year)
            {
                s.DisplayDate = agendaTodayText;
            }
            else
            {
                s.DisplayDate = agendaDateTitle + " " +
                                startDateSlot.ToString("dd MMMM yyyy", TranslatorManager.GetCurrentCultureInfo());
            }

            s.DisplayDate += " ";

            // Hours and minutes are zero-padded by hand to two digits: a 9:05 start with a
            // 45-minute duration appends "09:05 - 09:50".
            s.DisplayDate += startDateSlot.Hour >= 10 ? startDateSlot.Hour.ToString() : "0" + startDateSlot.Hour;
            s.DisplayDate += ":";
            s.DisplayDate += startDateSlot.Minute >= 10
                ? startDateSlot.Minute.ToString()
                : "0" + startDateSlot.Minute;
            s.DisplayDate += " - ";

            var endDateSlot = startDateSlot.AddMinutes(_slots.agenda.minimalDuration);

            s.DisplayDate += endDateSlot.Hour >= 10 ? endDateSlot.Hour.ToString() : "0" + endDateSlot.Hour;
            s.DisplayDate += ":";
            s.DisplayDate += endDateSlot.Minute >= 10 ? endDateSlot.Minute.ToString() : "0" + endDateSlot.Minute;

            return s;
        }

        /// <summary>
        /// Shows the no-connection message, then logs an App Center event whose name carries a UTC
        /// timestamp and whose payload is the full serialized prospect; logging failures are
        /// ignored.
        /// </summary>
        public async override void ActionNoConnexionException()
        {
            await ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Warning"), TranslatorManager.GetTranslation("NoInternetConnectionMessage"), "Ok");

            try
            {
                Analytics.TrackEvent(DateTime.UtcNow.ToString("yyyy-MM-dd hh:mm:ss") + " " + "ActionNoConnexionException" + " EXCEPTION", new Dictionary<string, string> { { "_infoProspect", JsonConvert.SerializeObject(_infoProspect) } });
            }
            catch
            {

            }

        }

        public async override void ActionServiceException(ServiceException ex)
        {
            await ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Information"), TranslatorManager.GetTranslation("ErrorTryAgain"), "Ok");

            try
            {
                // Logs only a reduced copy of the prospect (cause fields, origin, licence plate,
                // phone) plus the exception message; if the prospect or its nested objects are
                // null, the exception is swallowed and nothing is logged.
                var infoProspect = JsonConvert.SerializeObject(new CallProspectGeoLocalizedLight { cause = _infoProspect.cause, causeDescription = _infoProspect.causeDescription, causeType = _infoProspect.causeType, origin = _infoProspect.origin, licencePlate = _infoProspect.vehicle.licencePlate, phone = _infoProspect.phoneNumber.number });
                Analytics.TrackEvent(DateTime.UtcNow.ToString("yyyy-MM-dd hh:mm:ss") + " " + "ActionServiceException" + " EXCEPTION", new Dictionary<string, string> { { "_infoProspect", infoProspect }, { "message", ex.Message } });
            }
            catch
            {

            }
        }

        /// <summary>
        /// Same message and reduced logging as ActionServiceException, under a different event
        /// name.
        /// </summary>
        public async override void ActionUnHandledException(Exception ex)
        {
            await ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Information"), TranslatorManager.GetTranslation("ErrorTryAgain"), "Ok");

            try
            {
                var infoProspect = JsonConvert.SerializeObject(new CallProspectGeoLocalizedLight { cause = _infoProspect.cause, causeDescription = _infoProspect.causeDescription, causeType = _infoProspect.causeType, origin = _infoProspect.origin, licencePlate = _infoProspect.vehicle.licencePlate, phone = _infoProspect.phoneNumber.number });
                Analytics.TrackEvent(DateTime.UtcNow.ToString("yyyy-MM-dd hh:mm:ss") + " " + "ActionUnHandledException" + " EXCEPTION", new Dictionary<string, string> { { "_infoProspect", infoProspect }, { "message", ex.Message } });
            }
            catch
            {

            }
        }
    }
}
