/*
 * Drives the whole app through the shared AppFixture against the in-process backend: the seeded
 * tester logs in, goes from home to the request page, through the wizard and the pictures page to
 * the assistance choice, and each test checks both the view models and the backend state (cases,
 * media, smart-call queue, log). The constructor seeds the tester's profile with a proven mobile
 * number and one car under the state lock, and Dispose puts everything back so the next test
 * starts clean. Each step runs through _app.Do or _app.WaitFor, so commands run on the UI thread
 * and values are read only once the app has settled. The helpers chain: Compose calls LogIn, which
 * calls ToLogin, and ToPictures and Submit carry on from the view model they are given.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using DorveNo.Assistance.ViewModels;
using DorveNo.Assistance.Views;
using DorveNo.Backend;
using DorveNo.Common.Classes;
using DorveNo.Common.Interfaces;
using DorveNo.Map.Views;
using DorveNo.Onboarding.ViewModels;
using DorveNo.Operations.Assistance;
using DorveNo.Phone;
using DorveNo.ViewModels;
using DorveNo.Vehicles.ViewModels;
using DorveNo.Vehicles.Views;
using Xamarin.Forms;
using Xunit;
using Home = DorveNo.Map.ViewModels.MainPageViewModel;
using Request = DorveNo.Assistance.ViewModels.MainPageViewModel;

namespace DorveNo.Tests
{
    /// <summary>Home, the assistance request and its confirmations, the Call page; the seeded tester with a proven phone and a car.</summary>
    [Collection("App")]
    public class AssistanceTests : IDisposable
    {
        /// <summary>
        /// The seeded, already proven number. Dispose closes the cases of this number and of
        /// +32470112233, the changed number some tests prove by SMS.
        /// </summary>
        const string Phone = "+32470123456";
        readonly AppFixture _app;
        readonly User _tester;
        /// <summary>
        /// Copies of the tester's profile nodes as they were before this test, which Dispose puts
        /// back.
        /// </summary>
        readonly JsonNode _phones, _vehicles, _deafMute;

        /// <summary>
        /// xUnit builds a new instance for each test, so this seeding and Dispose run around every
        /// test, while the fixture and its backend are shared by the whole "App" collection.
        /// </summary>
        public AssistanceTests(AppFixture app)
        {
            _app = app;
            // The backend state is the lock object the tests share with the server. Every read or
            // write of the profile, cases or tokens takes it.
            lock (app.Server.State)
            {
                _tester = app.Server.State.UserByEmail("tester@example.com");
                // DeepClone gives a detached copy, so later edits of the live profile cannot
                // change what Dispose restores. A missing node gives null.
                _phones = _tester.Profile["Phones"]?.DeepClone();
                _vehicles = _tester.Profile["Vehicles"]?.DeepClone();
                _deafMute = _tester.Profile["Deaf_Mute"]?.DeepClone();
                // One verified MOBILE number, so the request starts with a number that needs no
                // SMS proof. One car, so home has a vehicle to select.
                _tester.Profile["Phones"] = new JsonArray(new JsonObject { ["id"] = "p1", ["number"] = Phone, ["numberTypeEnum"] = "MOBILE", ["isVerified"] = 1 });
                _tester.Profile["Vehicles"] = new JsonArray(new JsonObject { ["Id"] = 901, ["Name"] = "Family car", ["licencePlate"] = "1-ABC-123",
                    ["brand"] = new JsonObject { ["id"] = "VW", ["description"] = "Volkswagen" }, ["vehicleTypeEntry"] = new JsonObject { ["id"] = "CAR" } });
            }
        }

        /// <summary>
        /// Leaves the backend, the environment and the dialog answerer as the next test expects
        /// them.
        /// </summary>
        public void Dispose()
        {
            lock (_app.Server.State)
            {
                _tester.Profile["Phones"] = _phones;
                _tester.Profile["Vehicles"] = _vehicles;
                // Removing first and re-adding only when there was an original drops a Deaf_Mute
                // value that a test added to a profile that had none.
                _tester.Profile.Remove("Deaf_Mute");
                if (_deafMute != null) _tester.Profile["Deaf_Mute"] = _deafMute;
                // Closing these cases means OpenCaseOf finds nothing for these numbers in the next
                // test, so OpenCase != null there proves a new case was opened.
                foreach (var c in Server.Cases.Values.Where(c => c.Phone == Phone || c.Phone == "+32470112233")) c.Closed = true;
                Server.SmartCallQueue.Clear();
                Server.Notifications.RemoveAll(n => n.UserId == _tester.Id);
            }
            foreach (var v in new[] { "DORVENO_LATITUDE", "DORVENO_LONGITUDE", "DORVENO_MEDIA_PHOTO", "DORVENO_MEDIA_VIDEO", "DORVENO_VIDEO_MS" })
                Environment.SetEnvironmentVariable(v, null);
            Dialogs.Answerer = null;
        }

        State Server => _app.Server.State;

        /// <summary>
        /// The tester's open case on the seeded number, or null. It is read again on each access,
        /// which lets WaitFor poll it.
        /// </summary>
        Case OpenCase { get { lock (Server) return Server.OpenCaseOf(Phone); } }

        /// <summary>
        /// The live white-label settings of the running shell. Tests change options such as
        /// callsFromAbroad on this object directly before the command that reads them.
        /// </summary>
        WhiteLabelSettings Settings => ((IWhiteLabelSettings)_app.Shell).WhiteLabelSettings;

        /// <summary>Starts the app of a new phone: the language, the carousel, the Login page.</summary>
        LoginViewModel ToLogin()
        {
            _app.Start(0);
            return _app.ToLogin();
        }

        /// <summary>Logs in on the Login page and waits for home with its address.</summary>
        Home LogIn(LoginViewModel login = null)
        {
            // Without a given Login page, a new phone is started and walked to one.
            login ??= ToLogin();
            // The fields are set and settled in one Do before Signin runs in a second, so the
            // command sees the typed credentials.
            _app.Do(() => { login.SwitchLoginCommand.Execute(null); login.Email = "tester@example.com"; login.Password = "Tester123!"; });
            _app.Do(() => login.Signin.Execute(null));
            // The failure message carries the page and the messages shown, which tell where the
            // login stopped.
            Assert.True(_app.WaitFor(() => _app.Page is BellelioWeb), "home: " + _app.Page + string.Join("|", _app.Messages));
            var home = _app.ViewModel<Home>();
            // The phone's fix comes later: the address of the position found, which sets the map's centre.
            Assert.True(_app.WaitFor(() => home.SearchText != null && _app.Shell.GetApplicationProperty("MapCenter") != null), "no address");
            return home;
        }

        /// <summary>From home to the request page.</summary>
        Request Compose()
        {
            var home = LogIn();
            _app.Do(() => home.GoToAssistanceCommand.Execute(null));
            Assert.True(_app.WaitFor(() => _app.Page is DorveNo.Assistance.Views.MainPage), "page: " + _app.Page);
            return _app.ViewModel<Request>();
        }

        /// <summary>From the request page through the wizard's answers to the pictures page.</summary>
        Request ToPictures(Request request, params string[] answers)
        {
            // Opens the wizard. Each answer is then tapped by its button text, in order.
            _app.Do(() => request.ContinueToIncidentPictureCommand.Execute(null));
            foreach (var answer in answers)
                Tap(answer);
            // The answers must end on the pictures page. A wrong answer chain fails here and not
            // later.
            Assert.IsType<IncidentPicturePage>(_app.Page);
            return _app.ViewModel<Request>();
        }

        ChooseAssistTypeViewModel Submit(Request pictures)
        {
            _app.Do(() => pictures.ChooseAssistanceTypeCommand.Execute(null));
            Assert.True(_app.WaitFor(() => _app.Page is ChooseAssistType), "page: " + _app.Page);
            return _app.ViewModel<ChooseAssistTypeViewModel>();
        }

        /// <summary>Taps the button of the visible page that shows the text.</summary>
        void Tap(string text)
        {
            // Finds the first Button in the visible page's logical tree whose text equals the
            // given text exactly.
            var button = Descendants(_app.Page).OfType<Xamarin.Forms.Button>().FirstOrDefault(b => b.Text == text);
            Assert.True(button != null, text + " not on " + _app.Page);
            _app.Do(() => button.SendClicked());
        }

        /// <summary>
        /// Pre-order walk that yields the element itself first, then recurses into each logical
        /// child.
        /// </summary>
        static IEnumerable<Element> Descendants(Element e) => new[] { e }.Concat(((IElementController)e).LogicalChildren.SelectMany(Descendants));

        static string File(string name, int bytes)
        {
            var path = Path.Combine(Path.GetTempPath(), "h12-" + name);
            // Bytes count up 0, 1, 2 … and wrap past 255. The tests only check the length later,
            // e.g. 64 for the photo.
            System.IO.File.WriteAllBytes(path, Enumerable.Range(0, bytes).Select(i => (byte)i).ToArray());
            return path;
        }

        [Fact]
        public void HomeLocatesTheUserAndAsksAssistanceForTheCarouselVehicle()
        {
            // Default position, so home shows the Brussels address and the seeded car.
            var home = LogIn();
            Assert.Equal("Rue de la Loi 16, 1000 Brussels, Belgium", home.SearchText);
            Assert.Equal("Family car", home.SelectedVehicleItem.Name);
            // The map URL carries the position's latitude and longitude.
            Assert.Contains("map_50.8466,4.3517,", home.UrlBellelioWeb);

            _app.Do(() => home.GoToAssistanceCommand.Execute(null));

            Assert.True(_app.WaitFor(() => _app.Page is DorveNo.Assistance.Views.MainPage), "page: " + _app.Page);
            var request = _app.ViewModel<Request>();
            Assert.Equal(home.SearchText, request.Address);
            Assert.Equal("Family car / 1-ABC-123", request.SelectedCarName);
            Assert.Equal(false, _app.Shell.GetApplicationProperty("IsAbroad"));
        }

        [Fact]
        public void AbroadTheRequestIsMarkedAbroadOrRefusedWhenCallsFromAbroadAreOff()
        {
            // Set before LogIn, so the phone's position fix is this one, in Paris.
            Environment.SetEnvironmentVariable("DORVENO_LATITUDE", "48.8656");
            Environment.SetEnvironmentVariable("DORVENO_LONGITUDE", "2.3212");
            var home = LogIn();
            // With calls from abroad off, the command shows the translated callsDeactivated text
            // and stays on home.
            Settings.global.options.callsFromAbroad = false;
            _app.Do(() => home.GoToAssistanceCommand.Execute(null));
            Assert.Contains(TranslatorManager.GetTranslationWhiteLabel(Settings.global.generalText.callsDeactivated), _app.Messages);
            Assert.IsType<BellelioWeb>(_app.Page);

            Settings.global.options.callsFromAbroad = true;
            _app.Do(() => home.GoToAssistanceCommand.Execute(null));
            var request = _app.ViewModel<Request>();
            Assert.Equal("Place de la Concorde, 75008 Paris, France", request.Address);
            // Abroad, even Flat tyre gives no digital intake; compare
            // TheWizardsAnswerGivesTheDiagnosisAndTheDigitalIntake, where it does.
            var pictures = ToPictures(request, "Flat tyre");
            Assert.False(pictures.IsDigitalIntake);
            var choose = Submit(pictures);
            // Each dialog shown from here on is answered with its first button.
            Dialogs.Answerer = d => d.Buttons[0];
            _app.Do(() => choose.CallCommand.Execute(null));
            Assert.True(_app.WaitFor(() => OpenCase != null));
            // An abroad request carries the ABROAD context and the ASSIST_ABROAD business id.
            Assert.Equal("ABROAD", (string)OpenCase.Request["callContext"]);
            Assert.Equal("ASSIST_ABROAD", (string)OpenCase.Request["businessId"]);
            // Tracking accepted: abroad the member is told the case number instead.
            Assert.True(_app.WaitFor(() => _app.Messages.Any(m => m?.Contains(OpenCase.CidDos) == true)), string.Join("|", _app.Messages));
            Assert.IsType<BellelioWeb>(_app.Page);
        }

        [Fact]
        public void ArrivingHomeShowsTheUnreadBellAndTheOpenCaseThenOpensTheCaseAtTheNextStart()
        {
            // A notification for the tester already waits on the backend when the app logs in.
            lock (Server) Server.Notify(_tester, 1, "Your patrol", "A patrol is on its way");
            var home = LogIn();
            // The bell turns to the red icon once the unread notification is loaded.
            Assert.True(_app.WaitFor(() => ((MyShellViewModel)_app.Shell).NotificationIcon is UriImageSource u && u.Uri.ToString().Contains("icon-red")), "bell");
            Assert.True(_app.WaitFor(() => home.GrayButtonText == "Advice"));
            // The case is opened on the backend behind the app's back, with the seeded number and
            // origin APP.
            lock (Server) Server.OpenCase(new JsonObject { ["phoneNumber"] = new JsonObject { ["number"] = Phone }, ["origin"] = "APP" }, "sc1");
            // Sending the app to the background and back makes home look again and find the open
            // case.
            DeviceSetup.Sleep();
            DeviceSetup.Resume();
            Assert.True(_app.WaitFor(() => home.BackToTT), "gray button");
            Assert.Equal("Follow my assistance", home.GrayButtonText);

            // A returning user: the login kept on the phone.
            _app.Start(0, newUser: false);
            // The kept login and the open case send the app straight to tracking, with the case
            // number stored in the shell.
            Assert.True(_app.WaitFor(() => _app.Page is DorveNo.TrackAndTrace.Views.MainTabbedPage), "page: " + _app.Page);
            Assert.Equal(OpenCase.CidDos, _app.Shell.GetApplicationProperty("cidDos"));
        }

        [Fact]
        public void TheRequestTakesTheOccupantsSituationCheckedPhoneAndAnAddressPickedOnTheMap()
        {
            var request = Compose();
            // One adult and one child are added; the label below shows 2 adults / 1 child.
            _app.Do(() => { request.ModifyOccupantsNumberAdultsCommand.Execute("1"); request.ModifyOccupantsNumberChildrenCommand.Execute("1"); });
            _app.Do(() => request.ValidateOccupants.Execute(null));
            _app.Do(() => request.ChooseProblem.Execute("10"));
            _app.Do(() => request.EditFieldCommand.Execute("0"));
            // Too short a number: the app shows an error message and keeps the seeded number,
            // which the next assert checks.
            _app.Do(() => { request.PopupEntry = "0470 12"; request.ValidateEditFieldCommand.Execute(null); });
            Assert.True(_app.WaitFor(() => _app.Messages.Length > 0));
            Assert.Equal(Phone, request.PhoneNumber);
            // A full national number is stored in international form, 0470 11 22 33 →
            // +32470112233.
            _app.Do(() => { request.PopupEntry = "0470 11 22 33"; request.ValidateEditFieldCommand.Execute(null); });
            Assert.True(_app.WaitFor(() => request.PhoneNumber == "+32470112233"));

            _app.Do(() => request.EditAdressWithMapPopupCommand.Execute(null));
            var entry = _app.Page.FindByName<Entry>("entry");
            // The entry is marked focused as a renderer would, then typed into, so the page's
            // search reacts to the text.
            _app.Do(() => { ((IElementController)entry).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true); entry.Text = "Grote Markt"; });
            var predictions = _app.Page.FindByName<ListView>("predictions");
            // The search must give exactly one prediction; Single fails otherwise.
            _app.Do(() => predictions.SelectedItem = predictions.ItemsSource.Cast<object>().Single());
            _app.Do(() => _app.ViewModel<Home>().ConfirmAdressCommand.Execute(null));

            // Confirming on the map brings back the same request view model, with the new address
            // and location.
            Assert.Same(request, _app.ViewModel<Request>());
            Assert.Equal("Grote Markt 1, 2000 Antwerp, Belgium", request.Address);
            Assert.Equal(51.2213, ((Xamarin.Essentials.Location)_app.Shell.GetApplicationProperty("CurrentLocationKey")).Latitude);
            Assert.Equal("2 adults / 1 child", request.OccupantsLabelChildrenAndAdults);
            Assert.Equal("I have a flat tyre.", request.SituationLabel);
            // Messages lists the oldest first, so this is the error from the short number.
            Assert.Equal("This is not a valid mobile number.", _app.Messages.First());
        }

        [Fact]
        public void PhotosAndShortVideosAreUploadedAtMostEight()
        {
            // One photo of 64 bytes and one video of 256 bytes, so the uploaded sizes tell them
            // apart.
            Environment.SetEnvironmentVariable("DORVENO_MEDIA_PHOTO", File("photo.jpg", 64));
            Environment.SetEnvironmentVariable("DORVENO_MEDIA_VIDEO", File("clip.mp4", 256));
            var pictures = ToPictures(Compose(), "Engine", "No");
            _app.Do(() => pictures.TakePicture.Execute(null));
            Assert.True(_app.WaitFor(() => pictures.Pictures.Count == 1 && pictures.Pictures[0].Id > 0), "photo: " + pictures.Pictures.Count);
            // A 25-second clip is refused with the videoTooLong message and adds nothing.
            Environment.SetEnvironmentVariable("DORVENO_VIDEO_MS", "25000");
            _app.Do(() => pictures.SelectVideo.Execute(null));
            Assert.Contains(TranslatorManager.GetTranslationWhiteLabel(Settings.assistance.videoTooLong), _app.Messages);
            // A 15-second clip is accepted.
            Environment.SetEnvironmentVariable("DORVENO_VIDEO_MS", "15000");
            // One photo plus eight videos is nine tries. Only seven videos fit under the limit of
            // eight, and the ninth try shows tooMuchPicturesError.
            for (int i = 0; i < 8; i++)
                _app.Do(() => pictures.SelectVideo.Execute(null));

            Assert.True(_app.WaitFor(() => _app.Messages.Contains(TranslatorManager.GetTranslationWhiteLabel(Settings.assistance.tooMuchPicturesError))));
            Assert.Equal(8, pictures.Pictures.Count);
            // The first two items are the photo and the first video, and the backend stored 64 and
            // 256 bytes for them.
            lock (Server)
                Assert.Equal(new[] { 64, 256 }, pictures.Pictures.Take(2).Select(p => Server.Media[p.Id].Data.Length));
        }

        [Fact]
        public void TheWizardsAnswerGivesTheDiagnosisAndTheDigitalIntake()
        {
            var request = Compose();
            _app.Do(() => request.ContinueToIncidentPictureCommand.Execute(null));
            Assert.IsType<WizardScreen>(_app.Page);
            // Engine, then "Yes, but it stops", gives the Engine stalls diagnosis and no digital
            // intake.
            Tap("Engine");
            Tap("Yes, but it stops");
            var pictures = _app.ViewModel<Request>();
            Assert.False(pictures.IsDigitalIntake);
            Assert.Equal("Engine stalls", pictures.PaviCode.causeDescription);

            // Three back presses return to the request page, settling after each one so every page
            // is gone before the next press.
            for (int i = 0; i < 3; i++)
            {
                DeviceSetup.PressBack();
                _app.Settle();
            }
            // Flat tyre gives cause "10", the same value ChooseProblem takes, and a digital
            // intake.
            pictures = ToPictures(_app.ViewModel<Request>(), "Flat tyre");
            Assert.True(pictures.IsDigitalIntake);
            Assert.Equal("10", pictures.PaviCode.cause);
        }

        [Fact]
        public void SubmittingAChangedNumberProvesItBySmsBeforeTheChoice()
        {
            var request = Compose();
            _app.Do(() => request.EditFieldCommand.Execute("0"));
            // A changed number without a proof goes through the SMS check when the request is
            // submitted.
            _app.Do(() => { request.PopupEntry = "0470112233"; request.ValidateEditFieldCommand.Execute(null); });
            Assert.True(_app.WaitFor(() => request.PhoneNumber == "+32470112233"));
            var pictures = ToPictures(request, "Engine", "Yes, but it stops");
            _app.Do(() => _app.Page.FindByName<Editor>("FreeEntryEditor").Text = "Behind the church");
            _app.Do(() => pictures.ChooseAssistanceTypeCommand.Execute(null));

            // Submitting with the changed number leads to the SMS check page first, not to the
            // assistance choice.
            Assert.True(_app.WaitFor(() => _app.Page is DorveNo.Onboarding.Views.CheckPhoneNumberPage), "page: " + _app.Page);
            var check = _app.ViewModel<CheckPhoneNumberPageViewModel>();
            var code = _app.Server.LastSmsCode("+32470112233");
            // The backend's last code for this number is typed one digit per field. The code has
            // at least four characters here.
            _app.Do(() => { check.CodeNum1 = code.Substring(0, 1); check.CodeNum2 = code.Substring(1, 1); check.CodeNum3 = code.Substring(2, 1); check.CodeNum4 = code.Substring(3, 1); });
            _app.Do(() => check.NextStepCommand.Execute(null));
            Assert.True(_app.WaitFor(() => _app.Page is ChooseAssistType), "page: " + _app.Page + string.Join("|", _app.Messages));
            _app.Do(() => _app.ViewModel<ChooseAssistTypeViewModel>().CallMeBackCommand.Execute(null));
            Assert.True(_app.WaitFor(() => _app.Page is SmartCallConfirm), "page: " + _app.Page);
            // The text typed in the free entry is posted as the case's remark.
            lock (Server) Assert.Equal("Behind the church", (string)Server.OpenCaseOf("+32470112233").Request["remark"]);
        }

        [Fact]
        public void WhenOnlyACallIsOfferedTheProvenChangedNumberDialsTheHelpLine()
        {
            var request = Compose();
            // With no call confirmation and no call back, only a call is offered once the number
            // is proven.
            Settings.global.options.callConfirm = false;
            Settings.global.options.callBack = false;
            _app.Do(() => request.EditFieldCommand.Execute("0"));
            _app.Do(() => { request.PopupEntry = "0470112233"; request.ValidateEditFieldCommand.Execute(null); });
            Assert.True(_app.WaitFor(() => request.PhoneNumber == "+32470112233"));
            var pictures = ToPictures(request, "Engine", "Yes, but it stops");
            _app.Do(() => pictures.ChooseAssistanceTypeCommand.Execute(null));
            Assert.True(_app.WaitFor(() => _app.Page is DorveNo.Onboarding.Views.CheckPhoneNumberPage), "page: " + _app.Page);
            var check = _app.ViewModel<CheckPhoneNumberPageViewModel>();
            var code = _app.Server.LastSmsCode("+32470112233");
            // The dialog after the proof is answered with its second button, which leads to the
            // help line being dialled.
            Dialogs.Answerer = d => d.Buttons[1];
            _app.Do(() => { check.CodeNum1 = code.Substring(0, 1); check.CodeNum2 = code.Substring(1, 1); check.CodeNum3 = code.Substring(2, 1); check.CodeNum4 = code.Substring(3, 1); });
            _app.Do(() => check.NextStepCommand.Execute(null));

            Assert.True(_app.WaitFor(() => DeviceSetup.OpenedUris.Any()), "page: " + _app.Page);
            // The help line number, the same one CallCommand dials in the other tests.
            Assert.Equal("tel:+3220000000", DeviceSetup.OpenedUris.Last().ToString());
        }

        [Fact]
        public void AScheduledCallBackBooksItsSlotWhichIsNoLongerOffered()
        {
            var choose = Submit(ToPictures(Compose(), "Engine", "Yes, but it stops"));
            _app.Do(() => choose.SelectScheduledAppointmentCommand.Execute(null));
            _app.Do(() => choose.EditAppointmentCommand.Execute(null));
            var agenda = _app.ViewModel<AppointmentViewModel>();
            // Waits until the agenda has loaded at least two slots, because the second is taken.
            Assert.True(_app.WaitFor(() => agenda.TimeSlots?.Count > 1));
            var slot = agenda.TimeSlots[1];
            _app.Do(() => agenda.SelectTimeSlotCommand.Execute(slot));
            Assert.Same(slot, choose.SelectedAppointment);

            _app.Do(() => choose.CallMeBackCommand.Execute(null));
            Assert.True(_app.WaitFor(() => _app.Page is SmartCallConfirm), "page: " + _app.Page);
            var booked = OpenCase.Request["appointmentSlots"][0]["start"];
            Assert.Equal(slot.slot.start.hour, (int)booked["hour"]);
            // Asks the backend for the slots again with the app's token. The booked date, hour and
            // minute must be gone.
            var offered = AssistanceOperations.GetTimeSlots((string)_app.Shell.GetApplicationProperty("Token"), "APP").Result.availableSlots;
            Assert.DoesNotContain(offered, s => s.date.day == slot.date.day && s.slot.start.hour == slot.slot.start.hour && s.slot.start.minute == slot.slot.start.minute);
        }

        [Fact]
        public void CallNowPostsTheRequestAndItsPhotoThenDialsAndOffersTracking()
        {
            // A 32-byte photo, attached before the request is posted.
            Environment.SetEnvironmentVariable("DORVENO_MEDIA_PHOTO", File("breakdown.jpg", 32));
            var pictures = ToPictures(Compose(), "Engine", "No");
            _app.Do(() => pictures.TakePicture.Execute(null));
            Assert.True(_app.WaitFor(() => pictures.Pictures.Count == 1 && pictures.Pictures[0].Id > 0));
            var choose = Submit(pictures);
            // The first button accepts tracking, which ends on home with IsTTActive set.
            Dialogs.Answerer = d => d.Buttons[0];
            _app.Do(() => choose.CallCommand.Execute(null));

            Assert.True(_app.WaitFor(() => _app.Page is BellelioWeb), "page: " + _app.Page);
            Assert.Equal("tel:+3220000000", DeviceSetup.OpenedUris.Last().ToString());
            Assert.Equal("1-ABC-123", (string)OpenCase.Request["vehicle"]["licencePlate"]);
            // The case lists exactly the photo's id, the one uploaded from the pictures page.
            Assert.Equal(new[] { pictures.Pictures[0].Id }, OpenCase.Media);
            Assert.Equal(true, _app.Shell.GetApplicationProperty("IsTTActive"));
        }

        [Fact]
        public void AVehicleAddedFromTheRequestIsTheOneAskedFor()
        {
            var request = Compose();
            _app.Do(() => request.AddVehicle.Execute(null));
            // Waits for the form to have built its single field row before filling it in.
            Assert.True(_app.WaitFor(() => _app.Page is AddVehiclePage page && page.FindByName<StackLayout>("VehicleFields").Children.Count == 1), "page: " + _app.Page);
            var form = _app.ViewModel<AddVehiclePageViewModel>();
            _app.Do(() => { form.Name = "Polo"; form.LicencePlate = "1-NEW-321"; form.SaveCommand.Execute(null); });
            Assert.True(_app.WaitFor(() => _app.Page is DorveNo.Assistance.Views.MainPage), "page: " + _app.Page);
            Assert.Equal("Polo / 1-NEW-321", request.SelectedCarName);

            var choose = Submit(ToPictures(request, "Flat tyre"));
            // Whichever way this dialog is answered, the case is posted with the car added just
            // before.
            Dialogs.Answerer = d => d.Buttons[1];
            _app.Do(() => choose.CallCommand.Execute(null));
            Assert.True(_app.WaitFor(() => OpenCase != null));
            Assert.Equal("1-NEW-321", (string)OpenCase.Request["vehicle"]["licencePlate"]);
        }

        [Fact]
        public void CallNowStillDialsWhenTheRequestCannotBePosted()
        {
            var choose = Submit(ToPictures(Compose(), "Flat tyre"));
            // Removing the touring tokens makes the backend refuse the post. ToList copies them
            // first, so the dictionary is not changed while it is enumerated.
            lock (Server)
                foreach (var t in Server.Tokens.Values.Where(t => t.Kind == "touring").ToList()) Server.Tokens.Remove(t.Value);
            _app.Do(() => choose.CallCommand.Execute(null));

            // The dial happens even though the request was refused, and no case exists.
            Assert.Equal("tel:+3220000000", DeviceSetup.OpenedUris.Last().ToString());
            Assert.Null(OpenCase);
        }

        [Fact]
        public void ACallBackWaitsInTheSmartCallQueueAndShowsTheEstimatedTime()
        {
            var choose = Submit(ToPictures(Compose(), "Engine", "Yes, but it stops"));
            // The call-back messages refresh every 1 unit, so the estimated time shows up quickly.
            Settings.assistance.callBackMessagesRefreshTime = 1;
            _app.Do(() => choose.CallMeBackCommand.Execute(null));

            Assert.True(_app.WaitFor(() => _app.Page is SmartCallConfirm), "page: " + _app.Page);
            Assert.True(OpenCase.Request["callback"].GetValue<bool>());
            // The call back joins the backend's smart-call queue.
            Assert.True(_app.WaitFor(() => Server.SmartCallQueue.Count == 1));
            var confirm = _app.ViewModel<SmartCallViewModel>();
            Assert.True(_app.WaitFor(() => confirm.EstimatedTime == "Less than 10 min"), confirm.EstimatedTime);
            Assert.Equal("We call you back within 10 minutes.", confirm.MessageTitle);
        }

        [Fact]
        public void ADigitalIntakeOpensTheCaseAndItsConfirmationLeadsToTracking()
        {
            // Engine, then No, is a digital intake, so call back ends on DigitalIntakeConfirm
            // rather than SmartCallConfirm.
            var choose = Submit(ToPictures(Compose(), "Engine", "No"));
            _app.Do(() => choose.CallMeBackCommand.Execute(null));

            Assert.True(_app.WaitFor(() => _app.Page is DigitalIntakeConfirm), "page: " + _app.Page);
            // A digital intake opens a case without a smart call.
            Assert.Null(OpenCase.SmartCallId);
            Assert.Equal("1", _app.Shell.LoadPersistentProperty<string>("IsDigitalIntakeKey"));
            _app.Do(() => _app.ViewModel<ConfirmViewModel>().FollowAssistClickedCommand.Execute(null));
            Assert.True(_app.WaitFor(() => _app.Page is DorveNo.TrackAndTrace.Views.MainTabbedPage), "page: " + _app.Page);
            Assert.True(_app.WaitFor(() => _app.Shell.LoadPersistentProperty<string>("cidDos") == OpenCase.CidDos));
        }

        [Fact]
        public void ADeafMuteMemberIsAnsweredByEmailAndConfirmed()
        {
            // With Deaf_Mute set, submitting from the pictures page skips the assistance choice.
            lock (Server) _tester.Profile["Deaf_Mute"] = 1;
            var pictures = ToPictures(Compose(), "Flat tyre");
            // ChooseAssistanceTypeCommand is run here directly, as Submit would wait for
            // ChooseAssistType, which this member never sees.
            _app.Do(() => pictures.ChooseAssistanceTypeCommand.Execute(null));

            Assert.True(_app.WaitFor(() => _app.Page is DeafMuteConfirmedSend), "page: " + _app.Page);
            Assert.Contains(_app.Server.Log, l => l.StartsWith("E-mail to assistance-desk@example.com: deaf-mute member Test Operator (" + Phone + ")"));
            Assert.True(OpenCase.Request["deafMute"].GetValue<bool>());
            _app.Do(() => _app.ViewModel<DeafMuteConfirmedSendViewModel>().CancelCommand.Execute(null));
            Assert.True(_app.WaitFor(() => _app.Page is BellelioWeb), "page: " + _app.Page);
        }

        [Fact]
        public void TheCallPageDialsHelpLinesAndPostsASmartCallFirstWhenSignedIn()
        {
            var login = ToLogin();
            // Not signed in, call back dials the second line and posts nothing.
            _app.Do(() => login.CallTouringCommand.Execute(null));
            Tap("Call me back");
            Assert.Equal("tel:+3220000001", DeviceSetup.OpenedUris.Last().ToString());
            Assert.Null(OpenCase);

            // Signed in, a member with no car.
            lock (Server) _tester.Profile["Vehicles"] = new JsonArray();
            // Back from the Call page to the Login page, whose view model LogIn then reuses.
            DeviceSetup.PressBack();
            LogIn(_app.ViewModel<LoginViewModel>());
            // Signed in, the Call page is opened from the sliding menu.
            _app.OpenMenuEntry("Call");
            Tap("Assistance");
            Assert.Equal("tel:+3220000000", DeviceSetup.OpenedUris.Last().ToString());
            Assert.Null(OpenCase);
            Tap("Call me back");
            Assert.True(_app.WaitFor(() => OpenCase != null));
            Assert.Equal("tel:+3220000001", DeviceSetup.OpenedUris.Last().ToString());
            // A call back from the Call page is posted with an empty context and business id, and
            // its smart-call id is kept in the shell.
            Assert.Equal("", (string)OpenCase.Request["callContext"]);
            Assert.Equal("", (string)OpenCase.Request["businessId"]);
            Assert.Equal(OpenCase.SmartCallId, _app.Shell.GetApplicationProperty("SmartCallId"));
        }
    }
}
