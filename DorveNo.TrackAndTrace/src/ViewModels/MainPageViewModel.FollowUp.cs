/*
 * Drives the follow-up of one roadside case. GetEventsForCidDos pulls the case's actions through
 * CallAuthorizedService and flattens their events into a translated, newest-first EventList. From
 * the last action it takes the incident location and the patrol, which ShowPatrol turns into an
 * ETA and a map centre. The first event date and the first positive ETA are kept in fields and
 * persistent properties, and SetEscalationTimer adds the configured delay to them to decide when
 * the escalation button appears, re-checking with a one-shot timer while IsTimerRunning holds. Tab
 * commands swap MainContent and the map flags, the cancellation posts the member's reason and then
 * clears the stored case, and media are uploaded one by one into Pictures (at most 8) before
 * SendPictureExecute attaches their server ids to the case.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using MobileFabric.Infrastructure.Classes;
using Plugin.Media;
using Plugin.Media.Abstractions;
using DorveNo.Common.Classes;
using DorveNo.Common.Extensions;
using DorveNo.Common.Helpers;
using DorveNo.Common.Services;
using DorveNo.Common.Settings;
using DorveNo.DataTransferObjects.DTO;
using DorveNo.DataTransferObjects.DTO.Mulesoft;
using DorveNo.DataTransferObjects.DTO.TrackAndTrace;
using DorveNo.Operations.Assistance;
using DorveNo.Operations.Mulesoft;
using DorveNo.TrackAndTrace.UserControls;

namespace DorveNo.TrackAndTrace.ViewModels
{
    /// <summary>
    /// The case follow-up itself: the case's events and the patrol's position and ETA, the tabs,
    /// the escalation, the cancellation of the mission and the photos added to the case.
    /// </summary>
    public partial class MainPageViewModel
    {
        /// <summary>
        /// True while a one-shot escalation timer is pending, so repeated refreshes don't stack
        /// timers; the timer callback clears it before re-checking.
        /// </summary>
        private bool _isEscalationTimerSet;
        private int _timerPair;

        #region Events and patrol

        /// <summary>
        /// Loads the whole case and shows its events, newest first, above the first messages. The
        /// first load shows the busy state and starts the refresh timers; a failed refresh stays
        /// silent until the next one.
        /// </summary>
        private void GetEventsForCidDos(bool firstLoad)
        {
            // Without a case id there is nothing to fetch; the refresh spinner is stopped here so
            // it does not keep spinning.
            if (string.IsNullOrEmpty(_cidDos))
            {
                IsListRefreshing = false;
                return;
            }

            // The busy flags and the null error handler apply on the first load; on later
            // refreshes the handler given only stops the spinner, so a failure is not shown.
            CallAuthorizedService(async () =>
            {
                // The previous event count goes with the request; a null answer becomes an empty
                // list so the steps below still run.
                _actions = await AssistanceOperations.GetAllEventsForCidDos(new TTEventBindingModel
                {
                    CidDos = _cidDos,
                    Origin = _wlsvm.WhiteLabelSettings.global.application.origin,
                    LastCountEvent = _lastCountEvent
                }, _token) ?? new List<DataTransferObjects.DTO.TrackAndTrace.Action>();

                // The last action is treated as the current one: its location, patrol, status code
                // and sequence id feed the map, the escalation and the callback request.
                _action = _actions.LastOrDefault();
                // Actions without events are skipped and the events of all actions are merged into
                // one flat list.
                var events = _actions.Where(a => a.events != null).SelectMany(a => a.events).ToList();
                foreach (var evt in events)
                {
                    var date = evt.eventDate;
                    // Dates with year 0 or less get no Date or DateDisplay and are left out of the
                    // first-event search below; a valid one displays as "dd/MM HH:mm", e.g. 5
                    // March 14:07 gives "05/03 14:07".
                    if (date != null && date.year > 0)
                    {
                        date.Date = new DateTime(date.year, date.month, date.day, date.hour, date.minute, date.second, date.millisecond);
                        date.DateDisplay = date.Date.ToString("dd/MM HH:mm");
                    }
                    // The label is the entry with the same eventType: French and Dutch get their
                    // own text, any other language the libUk text, and an unknown type shows its
                    // raw code.
                    var label = labels?.FirstOrDefault(l => l.eventType == evt.eventType);
                    evt.EventLabel = label == null ? evt.eventType
                        : language == (int)Languages.fr ? label.libFr : language == (int)Languages.nl ? label.libNl : label.libUk;
                    evt.ParentViewModel = this;
                }

                // New events are signalled only on refreshes: 5 events after a stored count of 3
                // gives true, while the first load never does. The count is then kept for the next
                // request.
                bool hasNewEvents = !firstLoad && events.Count > _lastCountEvent;
                _lastCountEvent = events.Count;
                _events = events.OrderByDescending(e => e.eventDate?.Date).ToList();
                // An event of type 005B keeps the patrol from being shown below and keeps the
                // escalation hidden.
                has005B = events.Any(e => e.eventType == "005B");

                // The stored first event date and first ETA belong to the case whose first event is at that date; another
                // case starts both again.
                var firstEvent = events.Where(e => e.eventDate != null && e.eventDate.year > 0).Select(e => e.eventDate.Date).DefaultIfEmpty().Min();
                // DefaultIfEmpty makes Min return default(DateTime) when there is no dated event,
                // so such a case changes nothing. A new first date resets the kept ETA to 0, so
                // the next positive patrol ETA becomes the promised one, and hides the escalation.
                if (firstEvent != default(DateTime) && firstEvent != _firstEventDateTime)
                {
                    _firstEventDateTime = firstEvent;
                    _eta = 0;
                    IsEscalationVisible = false;
                    ShellViewModel.SetApplicationProperty("FirstEventDate", _firstEventDateTime);
                    ShellViewModel.SavePersistentPropertyAsync("FirstEventDate", _firstEventDateTime);
                }

                // The first messages (no event type) stay at the bottom of the list.
                var list = _events.Concat(EventList?.Where(e => e.eventType == null) ?? Enumerable.Empty<Event>()).ToList();
                // Only the top item is marked first and every item but the bottom one gets
                // IsNotLastEvent; 3 items give IsFirst true/false/false and IsNotLastEvent
                // true/true/false.
                for (int i = 0; i < list.Count; i++)
                {
                    list[i].IsFirst = i == 0;
                    list[i].IsNotLastEvent = i < list.Count - 1;
                }
                EventList = new ObservableCollection<Event>(list);
                // The status line shows the newest item's label, or null when the list is empty.
                StatusMessage = list.FirstOrDefault()?.EventLabel;
                LastRefreshDate = DateTime.Now.ToString("HH:mm");

                if (_action != null && _action.locationSinistre != null)
                {
                    SinisterLocation = new Position(_action.locationSinistre.lat, _action.locationSinistre.lng);
                }
                // The patrol id is kept even when 005B hides the patrol; the map tab checks both
                // before polling the position.
                _patrolID = _action?.patrol?.patrolId;
                if (_action?.patrol != null && !has005B)
                {
                    ShowPatrol(_action.patrol);
                }

                // Re-run on every load so a new ETA, status or 005B event updates the escalation.
                SetEscalationTimer();
                // Raised on the main thread, carrying whether new events arrived.
                Device.BeginInvokeOnMainThread(() => ShowStatusExecuted?.Invoke(hasNewEvents, null));
                IsListRefreshing = false;
            }, firstLoad, firstLoad, firstLoad ? null : (Action<Exception>)(e => { IsListRefreshing = false; }));

            // Each arrival on the page starts the refresh again: leaving it (a page on top) stopped it.
            if (firstLoad)
            {
                // IsTimerRunning is also read by the escalation timer callback; BackExecute and a
                // successful cancellation set it back to false.
                IsTimerRunning = true;
                StartGetEventsTimer();
            }
        }

        /// <summary>
        /// Runs once the case was looked up from the phone number and SmartCall id: the case is
        /// kept like one opened from a notification, and its events are loaded.
        /// </summary>
        private void GetEvents()
        {
            // No case id means there is nothing to store or load.
            if (string.IsNullOrEmpty(_cidDos))
            {
                return;
            }

            // Kept in memory and persistently under "cidDos", the same key the cancellation
            // clears.
            ShellViewModel.SetApplicationProperty("cidDos", _cidDos);
            ShellViewModel.SavePersistentPropertyAsync("cidDos", _cidDos);
            // Loaded as a refresh (firstLoad false), so this path starts no busy state and no
            // refresh timer.
            GetEventsForCidDos(false);
        }

        /// <summary>
        /// Refreshes the patrol's position and ETA while the map is shown; a failure waits for the
        /// next tick.
        /// </summary>
        private void GetPatrolLocation()
        {
            // The empty handler swallows errors, and a null patrol leaves the last ETA and
            // position in place.
            CallAuthorizedService(async () =>
            {
                var patrol = await AssistanceOperations.GetPatrolPosition(_touringToken, _patrolID);
                if (patrol != null)
                {
                    ShowPatrol(patrol);
                }
            }, false, false, (e) => { });
        }

        /// <summary>
        /// Shows the patrol's ETA, and its position on the map when it has one. The first ETA given
        /// is kept ("ETA") for the escalation.
        /// </summary>
        private void ShowPatrol(Patrol patrol)
        {
            ArrivalTime = patrol.timeBeforeArrival;
            // DisplayETA is a clock time: at 14:10 with timeBeforeArrival 25 it shows "14:35".
            DisplayETA = DateTime.Now.AddMinutes(patrol.timeBeforeArrival).ToString("HH:mm");
            ArrivalTimeMessage = TranslatorManager.GetTranslation("Arrival") + " " + DisplayETA;
            // Only the first positive ETA since the last reset is kept, in memory and under "ETA";
            // later ETAs leave it alone, so the escalation deadline does not move.
            if (_eta == 0 && patrol.timeBeforeArrival > 0)
            {
                _eta = patrol.timeBeforeArrival;
                ShellViewModel.SetApplicationProperty("ETA", _eta);
                ShellViewModel.SavePersistentPropertyAsync("ETA", _eta);
            }

            // Without coordinates the map keeps its last patrol position and is not asked to
            // redraw.
            if (patrol.location == null)
            {
                return;
            }

            PatrolPosition = new Position(patrol.location.lat, patrol.location.lng);
            // With a known incident location the map centres midway: incident (50.0, 4.0) and
            // patrol (50.2, 4.4) give (50.1, 4.2); otherwise it centres on the patrol.
            MapCenter = SinisterLocation == default(Position) ? PatrolPosition
                : new Position((SinisterLocation.Latitude + PatrolPosition.Latitude) / 2, (SinisterLocation.Longitude + PatrolPosition.Longitude) / 2);
            // The map is redrawn only while the map tab is showing it.
            if (IsShowMap)
            {
                Device.BeginInvokeOnMainThread(() => ShowMapRequested?.Invoke(this, null));
            }
        }

        private void RaiseHideMapRequested()
        {
            IsShowMap = false;
            HideMapRequested?.Invoke(this, null);
        }

        /// <summary>
        /// The escalation is offered once per case, when the option is on, the patrol has not
        /// arrived and the case is in the configured status, escalationTime minutes after the first
        /// event plus the first ETA. Before that a one-shot timer checks again at that moment.
        /// </summary>
        private void SetEscalationTimer()
        {
            var settings = _wlsvm?.WhiteLabelSettings;
            // Nothing to schedule when the option is off, the callback was already sent, no
            // positive ETA is known or no first event date is stored.
            if (settings == null || !settings.global.options.escalation || _isEscalationAlreadySent || _eta <= 0 || _firstEventDateTime == default(DateTime))
            {
                return;
            }

            // The deadline is first event + ETA + escalationTime: first event 10:00, ETA 30 and
            // escalationTime 15 give 10:45, so at 10:20 the wait is 25 minutes.
            var wait = _firstEventDateTime.AddMinutes(_eta + settings.trackAndTrace.escalationTime) - DateTime.Now;
            if (wait > TimeSpan.Zero)
            {
                // A refresh before the deadline only returns while a timer is pending.
                if (!_isEscalationTimerSet)
                {
                    _isEscalationTimerSet = true;
                    Device.StartTimer(wait, () =>
                    {
                        _isEscalationTimerSet = false;
                        // The callback re-checks only while the follow-up runs, and returns false
                        // so the timer fires once.
                        if (IsTimerRunning)
                        {
                            SetEscalationTimer();
                        }
                        return false;
                    });
                }
                return;
            }

            // Past the deadline the button shows unless a 005B event exists, and only when no
            // status is configured or the current action's codStatutMtrAct equals it; each call
            // recomputes it, so a later status change can hide it again.
            IsEscalationVisible = !has005B && (string.IsNullOrEmpty(settings.trackAndTrace.escalationStatus)
                || (_action != null && _action.codStatutMtrAct == settings.trackAndTrace.escalationStatus));
        }

        private void MessageShowUser(string message)
        {
            ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Information"), message, "Ok");
        }

        #endregion

        #region Tabs

        private void OpenTTMapExecute()
        {
            // Each tab method sets its own flag and clears the other three, so exactly one tab is
            // marked.
            IsMap = true;
            IsStatus = IsCancel = IsPicture = false;
            MainContent = null;
            // The map shows only when a case is open.
            IsShowMap = !string.IsNullOrEmpty(_cidDos);
            // With a patrol id and no 005B event the position is fetched and ShowPatrol raises
            // ShowMapRequested; otherwise the map is centred on the incident right away.
            if (IsShowMap && !has005B && !string.IsNullOrEmpty(_patrolID))
            {
                GetPatrolLocation();
            }
            else if (IsShowMap)
            {
                MapCenter = SinisterLocation;
                Device.BeginInvokeOnMainThread(() => ShowMapRequested?.Invoke(this, null));
            }
        }

        private void OpenTTStatusExecute()
        {
            IsStatus = true;
            IsMap = IsCancel = IsPicture = IsShowMap = false;
            MainContent = _ttStatus;
        }

        private void OpenTTCancelCommandExecute()
        {
            IsCancel = true;
            IsMap = IsStatus = IsPicture = IsShowMap = false;
            // The cancel and picture views are created on first use and then reused, so what was
            // entered in them survives switching tabs.
            MainContent = _ttCancel ?? (_ttCancel = new TTCancel());
        }

        private void OpenTTAddPictureExecute()
        {
            IsPicture = true;
            IsMap = IsStatus = IsCancel = IsShowMap = false;
            MainContent = _ttAddPicture ?? (_ttAddPicture = new TTAddPicture());
        }

        private void OpenArrivalTimeMessageExecute()
        {
            // The event carries the toggled value, not the current one.
            ShowArrivalTimeExecuted?.Invoke(!IsArrivalTimeShown, null);
        }

        private void RefreshCommandExecute()
        {
            // The spinner is set here; GetEventsForCidDos clears it on success, on failure or when
            // there is no case.
            IsListRefreshing = true;
            GetEventsForCidDos(false);
        }

        /// <summary>
        /// A new Command is built each time the property is read.
        /// </summary>
        public ICommand ShareCommand => new Command(() => ShellViewModel.NavigateToPage(typeof(Views.ShareBreakdown)));

        private void PracticalAdviceExecute()
        {
            var parameters = new NavigationParameters();
            parameters.Parameters.Add("FromTT", true);
            // The module page is opened by its type name with a FromTT parameter.
            ShellViewModel.NavigateToModulePage("DorveNo.Advices.Views.MainPage, DorveNo.Advices", false, parameters);
        }

        /// <summary>
        /// Open popups close first; otherwise the follow-up stops and the app goes home.
        /// </summary>
        public void BackExecute()
        {
            // An open popup takes the back press and is closed; nothing else happens.
            if (ShowPicturePopUp || ShowPopupPreview)
            {
                CancelPopupExecute();
                return;
            }
            // Repeated presses after the first do nothing, so home is not opened twice; clearing
            // IsTimerRunning also stops the escalation re-check.
            if (_hasBackClicked)
            {
                return;
            }

            _hasBackClicked = true;
            IsTimerRunning = false;
            ShellViewModel.NavigateToHome();
        }

        #endregion

        #region Escalation and cancellation

        /// <summary>
        /// Asks the assistance to call the member back about the late patrol, once.
        /// </summary>
        private void EscalationExecute()
        {
            // Taps while a request is in flight are ignored; the finally clears the flag even when
            // the call throws, so a failed send can be tried again.
            if (_isSendingEscalation)
            {
                return;
            }

            _isSendingEscalation = true;
            CallAuthorizedService(async () =>
            {
                try
                {
                    // The overdue time is first event + promised ETA, without the escalationTime
                    // margin: 10:00 + 30 gives 10:30:00, sent as its parts.
                    var overdue = _firstEventDateTime.AddMinutes(_eta);
                    await AssistanceOperations.SendEscalation(new Callback
                    {
                        applicationId = _wlsvm.WhiteLabelSettings.global.application.appGuid,
                        actionId = _action?.cidSeqAction,
                        phoneNumber = new PhoneNumber { number = ShellViewModel.GetApplicationProperty("PhoneNumber") as string ?? ShellViewModel.GetUser<LorreVikProfile>()?.Phones?.FirstOrDefault()?.number },
                        etaDetail = new EtaDetail
                        {
                            promised = _eta,
                            overdueTime = new SimpleTimestamp { year = overdue.Year, month = overdue.Month, day = overdue.Day, hour = overdue.Hour, minute = overdue.Minute, second = overdue.Second }
                        }
                    }, _touringToken, _cidDos);

                    // Set only after success: the flag keeps SetEscalationTimer from offering the
                    // button again for this case.
                    _isEscalationAlreadySent = true;
                    IsEscalationVisible = false;
                    MessageShowUser(TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.trackAndTrace.escalationConfirmation));
                }
                finally
                {
                    _isSendingEscalation = false;
                }
            });
        }

        private void SelectIsCancelCheckboxCommandExecute()
        {
            IsCancelCheckboxSelected = !IsCancelCheckboxSelected;
        }

        /// <summary>
        /// Cancels the mission with the member's reason once the confirmation box is ticked. On
        /// success the case is forgotten and the app goes home.
        /// </summary>
        private void TTCancelCommandExecute()
        {
            // The confirmation box must be ticked; otherwise the tap does nothing.
            if (!IsCancelCheckboxSelected)
            {
                return;
            }

            var cancelMission = _wlsvm.WhiteLabelSettings.cancelMission;
            // A thrown error shows the same configured error message as a rejected cancel.
            CallAuthorizedService(async () =>
            {
                string env = "_p_";
                // The token is requested with the raw environment string, which only afterwards
                // becomes the host prefix used in the URL.
                var tokenMulesoft = await MulesoftOperations.GetTokenMulesoft(env);
                env = StringUtils.GetRealMulesoftEnv(env);

                var error = await MulesoftOperations.CancelMission(new CancelMissionDTO
                {
                    cid_dos = _cidDos,
                    messages = new List<MessageCancelMission>
                    {
                        new MessageCancelMission
                        {
                            // The title and text come from the configured prefixes, with the
                            // member's free text appended to the text.
                            title = TranslatorManager.GetTranslationWhiteLabel(cancelMission.webServiceTitlePrefix),
                            text = TranslatorManager.GetTranslationWhiteLabel(cancelMission.webserviceMessagePrefix) + FreeTextCancelMission
                        }
                    }
                }, tokenMulesoft.access_token, "https://" + env + "api.roadhelp.example/web-claim/v1/web-claims/cases-notifications");

                // The answer counts as an error only when it has a type or, failing that, a title;
                // the case then stays open and the member is told.
                if (error != null && !string.IsNullOrEmpty(error.type ?? error.title))
                {
                    MessageShowUser(TranslatorManager.GetTranslationWhiteLabel(cancelMission.confirmationErrorMessage));
                    return;
                }

                // On success the refresh stops and the stored case is cleared in memory and
                // persistently; the confirmation is awaited, so home opens only after the member
                // closes it.
                IsTimerRunning = false;
                ShellViewModel.SetApplicationProperty("cidDos", null);
                ShellViewModel.SetApplicationProperty("IsTTActive", false);
                await ShellViewModel.SavePersistentPropertyAsync("cidDos", null);
                await ShellViewModel.SavePersistentPropertyAsync("IsDigitalIntakeKey", null);
                await ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Information"),
                    TranslatorManager.GetTranslationWhiteLabel(cancelMission.confirmationText),
                    TranslatorManager.GetTranslationWhiteLabel(cancelMission.confirmationOkButton));
                ShellViewModel.NavigateToHome();
            }, true, true, (e) => MessageShowUser(TranslatorManager.GetTranslationWhiteLabel(cancelMission.confirmationErrorMessage)));
        }

        #endregion

        #region Pictures

        private async void TakePictureExecute()
        {
            // Refused permissions or a missing camera end here; the add-media popup event is
            // raised only once capture can start, and a cancelled shot gives a null file that
            // AddPhoto ignores.
            if (!await CheckMediaPermissions(_wlsvm.WhiteLabelSettings.assistance.unableTakePictures)) return;
            await CrossMedia.Current.Initialize();
            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported) return;

            ShowAddMediaPopUpExecuted?.Invoke(this, null);
            using (var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions { SaveToAlbum = false }))
            {
                AddPhoto(file);
            }
        }

        private async void SelectPictureExecute()
        {
            if (!await CheckMediaPermissions(_wlsvm.WhiteLabelSettings.assistance.unableTakePictures)) return;
            await CrossMedia.Current.Initialize();
            if (!CrossMedia.Current.IsPickPhotoSupported) return;

            ShowAddMediaPopUpExecuted?.Invoke(this, null);
            using (var file = await CrossMedia.Current.PickPhotoAsync(null))
            {
                AddPhoto(file);
            }
        }

        private async void MakeVideoExecute()
        {
            if (!await CheckMediaPermissions(_wlsvm.WhiteLabelSettings.assistance.unableTakeVideos)) return;
            await CrossMedia.Current.Initialize();
            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakeVideoSupported) return;

            ShowAddMediaPopUpExecuted?.Invoke(this, null);
            using (var file = await CrossMedia.Current.TakeVideoAsync(new StoreVideoOptions { Quality = VideoQuality.Medium }))
            {
                // The retry passed is this method itself, so the too-long dialog can start a new
                // recording.
                await AddVideo(file, true, MakeVideoExecute);
            }
        }

        private async void SelectVideoExecute()
        {
            if (!await CheckMediaPermissions(_wlsvm.WhiteLabelSettings.assistance.unableTakeVideos)) return;
            await CrossMedia.Current.Initialize();
            if (!CrossMedia.Current.IsPickVideoSupported) return;

            ShowAddMediaPopUpExecuted?.Invoke(this, null);
            using (var file = await CrossMedia.Current.PickVideoAsync())
            {
                await AddVideo(file, false, SelectVideoExecute);
            }
        }

        private async Task<bool> CheckMediaPermissions(IWhiteLabelMultiLanguage unableText)
        {
            // On refused permissions the member sees the configured denied title with the given
            // text, and false is returned.
            if (await CheckPermissions())
            {
                return true;
            }

            await ShellViewModel.ShowMessage(TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.assistance.permissionsDeniedError),
                TranslatorManager.GetTranslationWhiteLabel(unableText), "Ok");
            return false;
        }

        /// <summary>
        /// On iOS the photo is shrunk to 1920x1080 and uploaded at once; elsewhere it is listed with
        /// MustCreateImage and TTAddPicture uploads it once its image has loaded.
        /// </summary>
        private void AddPhoto(MediaFile file)
        {
            // A cancelled capture or pick arrives as null.
            if (file == null)
            {
                return;
            }

            var media = new AssistanceMedia
            {
                Source = ImageSource.FromFile(file.Path),
                Name = StringUtils.GetUniqueAssistanceMediaName(file.Path),
                IsPicture = true
            };
            if (Device.RuntimePlatform == Device.iOS)
            {
                // On iOS the bytes are read at once; if the resize gives nothing the original
                // bytes are used, and the upload runs without removePlaceholder because nothing
                // was listed yet.
                byte[] data = file.GetStream().ReadToEnd();
                byte[] resized = DependencyService.Get<IResizeImage>().ResizeImageByte(data, 1920, 1080);
                media.Data = resized == null || resized.Length == 0 ? data : resized;
                UploadPicture(media, false);
                return;
            }

            // Elsewhere only a local entry is listed; its data is not read here.
            media.MustCreateImage = true;
            AddPictureToList(media);
        }

        /// <summary>
        /// A video longer than 20 s (a recorded one is then deleted) is refused with a retry offer;
        /// otherwise it is uploaded with its thumbnail. A recording gets 6 s to be written first.
        /// </summary>
        private async Task AddVideo(MediaFile file, bool recorded, System.Action retry)
        {
            if (file == null || string.IsNullOrEmpty(file.Path))
            {
                return;
            }
            if (recorded)
            {
                // Gives the recorder 6000 ms to finish writing before the file is measured.
                await Task.Delay(6000);
            }

            var videoUtils = DependencyService.Get<IVideoUtils>();
            // The duration is in milliseconds: anything over 20000 (20 s) is refused.
            if (videoUtils.GetVideoDuration(file.Path) > 20000)
            {
                if (recorded)
                {
                    // Only a recording is deleted; a picked file is left as it is.
                    System.IO.File.Delete(file.Path);
                }
                ShellViewModel.ShowOkCancelDialog(TranslatorManager.GetTranslation("Information"),
                    TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.assistance.videoTooLong),
                    TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.assistance.retry),
                    TranslatorManager.GetTranslation("Cancel"), retry);
                return;
            }

            // The thumbnail is taken before the upload and becomes the Source of the server's
            // copy.
            var thumbnail = videoUtils.GetVideoThumbnail(file.Path);
            var media = new AssistanceMedia
            {
                Data = file.GetStream().ReadToEnd(),
                Name = StringUtils.GetUniqueAssistanceMediaName(file.Path)
            };
            // An empty file is dropped without a message.
            if (media.Data.Length == 0)
            {
                return;
            }

            // Uploaded at once; IsPicture is not set on this media, so OpenPreviewExecute shows it
            // with the icon.
            await CallAuthorizedService(async () =>
            {
                media = await AssistanceOperations.PostImage(media, _token);
                media.Source = ImageSource.FromFile(thumbnail);
                AddPictureToList(media);
            }, true, true);
        }

        /// <summary>
        /// Uploads the media and lists the server's copy (with its Id); removePlaceholder drops the
        /// local placeholder of this media first, and one already replaced lists nothing again.
        /// </summary>
        public void UploadPicture(AssistanceMedia aM, bool removePlaceholder)
        {
            // The local entry is kept apart because aM is replaced by the server's answer.
            var placeholder = aM;
            CallAuthorizedService(async () =>
            {
                aM = await AssistanceOperations.PostImage(aM, _token);
                // If the placeholder is no longer in Pictures the uploaded copy is not listed, so
                // it is not shown twice.
                if (removePlaceholder && !Pictures.Remove(placeholder))
                {
                    return;
                }
                aM.IsPicture = true;
                AddPictureToList(aM);
            }, true, true);
        }

        private void AddPictureToList(AssistanceMedia media)
        {
            // At most 8 entries: a ninth is refused with a message and not listed.
            if (Pictures.Count >= 8)
            {
                MessageShowUser(TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.assistance.tooMuchPicturesError));
                return;
            }

            Pictures.Add(media);
            ReloadPictureVideoDisplay?.Invoke(this, null);
        }

        /// <summary>
        /// Attaches the uploaded media to the case, then empties the list and shows the status.
        /// </summary>
        private void SendPictureExecute()
        {
            // Only media with a non-zero server Id are sent, so local entries still waiting for
            // upload are left out; with none the tap does nothing.
            var fileIds = Pictures.Where(o => o.Id != 0).Select(o => o.Id).ToList();
            if (fileIds.Count == 0)
            {
                return;
            }

            CallAuthorizedService(async () =>
            {
                await AssistanceOperations.SendImages(new SmartCallMediaUploadInfo
                {
                    AppGuid = _wlsvm.WhiteLabelSettings.global.application.appGuid,
                    DeviceId = DependencyService.Get<IPlatformSpecificUtils>().GetDeviceId(),
                    SmartCallId = ShellViewModel.GetApplicationProperty("SmartCallId") as string,
                    FileIds = fileIds,
                    Ciddos = _cidDos
                }, _token);

                // After sending, the list is replaced by an empty one, the display reloads and the
                // status tab opens.
                Pictures = new List<AssistanceMedia>();
                ReloadPictureVideoDisplay?.Invoke(this, null);
                OpenTTStatusExecute();
            });
        }

        private void OpenPreviewExecute(AssistanceMedia picture)
        {
            SelectedPicture = picture;
            if (!SelectedPicture.IsPicture)
            {
                // Videos get the icon as Path for the preview.
                SelectedPicture.Path = "pictureicon.png";
            }

            ShowPreviewPopUpExecuted?.Invoke(this, null);
        }

        private void CancelPopupExecute()
        {
            // The event of whichever popup is open is raised, the add-media popup first, and
            // PopupToDisplay is cleared in both cases.
            if (ShowPicturePopUp)
            {
                ShowAddMediaPopUpExecuted?.Invoke(this, null);
            }
            else if (ShowPopupPreview)
            {
                ShowPreviewPopUpExecuted?.Invoke(this, null);
            }
            PopupToDisplay = null;
        }

        #endregion
    }
}
