/*
 * Drives the phone app through a roadside case from the member's side, with the test playing the
 * call centre. Cases are opened directly on the server State and moved along by HTTP posts to the
 * operator endpoint, while the follow-up view model is polled with WaitFor. The constructor gives
 * the seeded tester one verified phone and one car; Dispose puts the saved copies back, closes all
 * cases, clears the smart-call queue, stops the follow-up timer and resets the photo variable and
 * the dialog answerer. LogIn, NewCase and FollowFromHome chain into the usual setup: a signed-in
 * home, an open case, then the follow-up reached from home's gray button.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json.Nodes;
using DorveNo.Assistance.ViewModels;
using DorveNo.Assistance.Views;
using DorveNo.Backend;
using DorveNo.Common.Classes;
using DorveNo.Common.Interfaces;
using DorveNo.Map.Views;
using DorveNo.Onboarding.ViewModels;
using DorveNo.Phone;
using DorveNo.TrackAndTrace.ViewModels;
using DorveNo.TrackAndTrace.Views;
using Xamarin.Forms;
using Xunit;
using Home = DorveNo.Map.ViewModels.MainPageViewModel;
using Request = DorveNo.Assistance.ViewModels.MainPageViewModel;
using TT = DorveNo.TrackAndTrace.ViewModels.MainPageViewModel;

namespace DorveNo.Tests
{
    /// <summary>Following a case and acting on it, the tester's case finder, the intervention reports; the seeded tester with a proven phone and a car.</summary>
    [Collection("App")]
    public class TrackAndTraceTests : IDisposable
    {
        /// <summary>
        /// The tester's verified number. OpenCase looks cases up by it and NewCase opens them with
        /// it.
        /// </summary>
        const string Phone = "+32470123456";
        readonly AppFixture _app;
        readonly User _tester;
        /// <summary>
        /// Copies taken in the constructor so that Dispose can write them back; each is null when
        /// the profile had no such key.
        /// </summary>
        readonly JsonNode _phones, _vehicles;

        public TrackAndTraceTests(AppFixture app)
        {
            _app = app;
            // The swap happens under the State's lock, so no other access sees a half-changed
            // profile.
            lock (app.Server.State)
            {
                _tester = app.Server.State.UserByEmail("tester@example.com");
                _phones = _tester.Profile["Phones"]?.DeepClone();
                _vehicles = _tester.Profile["Vehicles"]?.DeepClone();
                _tester.Profile["Phones"] = new JsonArray(new JsonObject { ["id"] = "p1", ["number"] = Phone, ["numberTypeEnum"] = "MOBILE", ["isVerified"] = 1 });
                _tester.Profile["Vehicles"] = new JsonArray(new JsonObject { ["Id"] = 901, ["Name"] = "Family car", ["licencePlate"] = "1-ABC-123",
                    ["brand"] = new JsonObject { ["id"] = "VW", ["description"] = "Volkswagen" }, ["model"] = new JsonObject { ["id"] = "VW-GOLF", ["description"] = "Golf" },
                    ["vehicleTypeEntry"] = new JsonObject { ["id"] = "CAR" } });
            }
        }

        public void Dispose()
        {
            // The follow-up view model's timer is turned off when it is still on screen, so it
            // doesn't run on into the next test.
            if (_app.Page?.BindingContext is TT tt) tt.IsTimerRunning = false;
            lock (Server)
            {
                _tester.Profile["Phones"] = _phones;
                _tester.Profile["Vehicles"] = _vehicles;
                // Every case is closed, not only the tester's, so OpenCaseOf finds none when the
                // next test starts.
                foreach (var c in Server.Cases.Values) c.Closed = true;
                Server.SmartCallQueue.Clear();
            }
            Environment.SetEnvironmentVariable("DORVENO_MEDIA_PHOTO", null);
            Dialogs.Answerer = null;
        }

        State Server => _app.Server.State;

        /// <summary>
        /// Reads, under the lock, whichever open case the State returns for the tester's number.
        /// </summary>
        Case OpenCase { get { lock (Server) return Server.OpenCaseOf(Phone); } }

        WhiteLabelSettings Settings => ((IWhiteLabelSettings)_app.Shell).WhiteLabelSettings;

        /// <summary>What the operator's console does: POST /__operator/cases/{cidDos}/{what}.</summary>
        void Operator(string cidDos, string what, string json)
        {
            // UseProxy is false, so the post goes straight to ProxyUrl. A failed status fails the
            // test with the response body as its message.
            using var http = new HttpClient(new HttpClientHandler { UseProxy = false });
            var r = http.PostAsync(_app.Server.ProxyUrl + "/__operator/cases/" + cidDos + "/" + what, new StringContent(json, Encoding.UTF8, "application/json")).Result;
            Assert.True(r.IsSuccessStatusCode, r.Content.ReadAsStringAsync().Result);
        }

        /// <summary>Starts the app, logs in on the Login page and waits for home with its address.</summary>
        Home LogIn()
        {
            _app.Start(0);
            var login = _app.ToLogin();
            // Switching the login mode comes before the fields are filled; the sign-in runs in a
            // second Do.
            _app.Do(() => { login.SwitchLoginCommand.Execute(null); login.Email = "tester@example.com"; login.Password = "Tester123!"; });
            _app.Do(() => login.Signin.Execute(null));
            Assert.True(_app.WaitFor(() => _app.Page is BellelioWeb), "home: " + _app.Page);
            var home = _app.ViewModel<Home>();
            // The phone's fix comes later: the address of the position found, which sets the map's centre.
            Assert.True(_app.WaitFor(() => home.SearchText != null && _app.Shell.GetApplicationProperty("MapCenter") != null), "no address");
            return home;
        }

        void Tap(string text)
        {
            // Unlike the shell tests' Tap, this one matches only Buttons by their Text on the
            // current page and runs the button's Command with its parameter. The assert gives a
            // readable message when the button is missing.
            var button = Descendants(_app.Page).OfType<Xamarin.Forms.Button>().FirstOrDefault(b => b.Text == text);
            Assert.True(button != null, text + " not on " + _app.Page);
            _app.Do(() => button.Command.Execute(button.CommandParameter));
        }

        static IEnumerable<Element> Descendants(Element e) => new[] { e }.Concat(((IElementController)e).LogicalChildren.SelectMany(Descendants));

        /// <summary>
        /// Event labels in list order, with the newest first, as the two-label check after the
        /// patrol shows. They are also joined into failure messages.
        /// </summary>
        static string[] Labels(TT tt) => tt.EventList.Select(e => e.EventLabel).ToArray();

        /// <summary>A case the call centre opened for the tester's car (as a request made earlier does), first event minutesAgo.</summary>
        Case NewCase(string plate = "1-ABC-123", int minutesAgo = 0)
        {
            lock (Server)
            {
                var c = Server.OpenCase(new JsonObject { ["phoneNumber"] = new JsonObject { ["number"] = Phone }, ["origin"] = "APP",
                    ["location"] = new JsonObject { ["lat"] = 50.8466, ["lng"] = 4.3517 }, ["cause"] = "00-ENGINE", ["causeDescription"] = "Engine stalls",
                    ["vehicle"] = new JsonObject { ["licencePlate"] = plate, ["brand"] = new JsonObject { ["description"] = "Volkswagen" },
                        ["model"] = new JsonObject { ["description"] = "Golf" }, ["vehicleTypeEntry"] = new JsonObject { ["id"] = "CAR" } } }, "sc-" + plate);
                // Backdates the first event by minutesAgo. For example, 60 minutes before 10:30
                // gives hour 9, minute 30; AddMinutes also carries the change across the day.
                var t = DateTime.Now.AddMinutes(-minutesAgo);
                c.Events[0]["eventDate"] = new JsonObject { ["year"] = t.Year, ["month"] = t.Month, ["day"] = t.Day, ["hour"] = t.Hour, ["minute"] = t.Minute, ["second"] = t.Second };
                return c;
            }
        }

        /// <summary>At home, signed in, an ongoing case appears: home offers it on its gray button, which opens the follow-up.</summary>
        TT FollowFromHome(Home home, int minutesAgo = 0, string patrolAt = null)
        {
            var c = NewCase(minutesAgo: minutesAgo);
            // The optional patrol JSON is posted before the resume, so the case already has a
            // patrol when home looks again.
            if (patrolAt != null) Operator(c.CidDos, "patrol", patrolAt);
            // Sleep followed by Resume makes home check again for an ongoing case and show the
            // gray button.
            DeviceSetup.Sleep();
            DeviceSetup.Resume();
            Assert.True(_app.WaitFor(() => home.BackToTT), "gray button");
            _app.Do(() => home.GrayButtonAction.Execute(null));
            Assert.True(_app.WaitFor(() => _app.Page is MainTabbedPage), "page: " + _app.Page);
            var tt = _app.ViewModel<TT>();
            // The follow-up counts as ready once its status reads the first message; the labels
            // are printed if it never does.
            Assert.True(_app.WaitFor(() => tt.StatusMessage == "We received your request"), string.Join("|", Labels(tt)));
            return tt;
        }

        [Fact]
        public void AfterACallBackRequestTheCaseIsFollowedAsTheOperatorMovesIt()
        {
            var home = LogIn();
            // Walks the assistance request: engine cause, the "it stops" answer, assistance type,
            // call me back, then follow.
            _app.Do(() => home.GoToAssistanceCommand.Execute(null));
            _app.Do(() => _app.ViewModel<Request>().ContinueToIncidentPictureCommand.Execute(null));
            Tap("Engine");
            Tap("Yes, but it stops");
            _app.Do(() => _app.ViewModel<Request>().ChooseAssistanceTypeCommand.Execute(null));
            Assert.True(_app.WaitFor(() => _app.Page is ChooseAssistType), "page: " + _app.Page);
            _app.Do(() => _app.ViewModel<ChooseAssistTypeViewModel>().CallMeBackCommand.Execute(null));
            Assert.True(_app.WaitFor(() => _app.Page is SmartCallConfirm), "page: " + _app.Page);
            _app.Do(() => _app.ViewModel<SmartCallViewModel>().FollowAssistClickedCommand.Execute(null));

            Assert.True(_app.WaitFor(() => _app.Page is MainTabbedPage), "page: " + _app.Page);
            var tt = _app.ViewModel<TT>();
            // The case was opened by the request itself, and the stored cidDos must be the same
            // one.
            var cidDos = OpenCase.CidDos;
            Assert.True(_app.WaitFor(() => Labels(tt).Contains("We received your request")), string.Join("|", Labels(tt)));
            Assert.Equal(cidDos, _app.Shell.LoadPersistentProperty<string>("cidDos"));
            Assert.Equal("We received your request", tt.StatusMessage);

            // The operator first posts an event and then a patrol with a position. The follow-up
            // must move to the patrol status, placed above the first event.
            Operator(cidDos, "events", "{\"eventType\":\"002\"}");
            Operator(cidDos, "patrol", "{\"patrolId\":\"P-101\",\"lat\":50.8600,\"lng\":4.3500}");
            Assert.True(_app.WaitFor(() => tt.StatusMessage == "A patrol is on its way", 75), string.Join("|", Labels(tt)));
            Assert.Equal(new[] { "A patrol is on its way", "We received your request" }, Labels(tt).Take(2));
            var eta = tt.ArrivalTime;
            // DisplayETA is now plus ArrivalTime minutes in HH:mm; for example, 12 minutes at
            // 14:05 gives "14:17".
            Assert.Equal(DateTime.Now.AddMinutes(eta).ToString("HH:mm"), tt.DisplayETA);
            Assert.Equal("Arrival at " + tt.DisplayETA, tt.ArrivalTimeMessage);
            Assert.Equal(50.86, tt.PatrolPosition.Latitude);

            _app.Do(() => tt.OpenTTMapCommand.Execute(null));
            Assert.True(tt.IsShowMap);
            // With the map open, moving the patrol closer updates its position. Back on the status
            // view, the arrival time is below the earlier one.
            Operator(cidDos, "patrol", "{\"lat\":50.8480,\"lng\":4.3570}");
            Assert.True(_app.WaitFor(() => tt.PatrolPosition.Latitude == 50.848, 20), "patrol: " + tt.PatrolPosition.Latitude);
            _app.Do(() => tt.OpenTTStatusCommand.Execute(null));
            Assert.True(tt.ArrivalTime < eta, tt.ArrivalTime + " < " + eta);
            var map = _app.Page.FindByName<Grid>("_baseLayout").Children.OfType<TK.CustomMap.TKCustomMap>().Single();
            // The map shows a pin at the patrol's new position and one at 50.8466.
            Assert.True(_app.WaitFor(() => map.CustomPins?.Any(p => p.Position.Latitude == 50.848) == true), "pins");
            Assert.Contains(map.CustomPins, p => p.Position.Latitude == 50.8466);
        }

        [Fact]
        public void FromHomesButtonPhotosAreAddedToTheCaseTheBreakdownSharedAndAdviceRead()
        {
            var photo = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "h13-breakdown.jpg");
            // Writes a 48-byte file of the values 0 to 47 and points the app's photo source at it;
            // Dispose clears the variable.
            System.IO.File.WriteAllBytes(photo, Enumerable.Range(0, 48).Select(i => (byte)i).ToArray());
            Environment.SetEnvironmentVariable("DORVENO_MEDIA_PHOTO", photo);
            var tt = FollowFromHome(LogIn());
            var c = OpenCase;
            _app.Do(() => tt.OpenTTAddPictureCommand.Execute(null));
            _app.Do(() => tt.TakePicture.Execute(null));
            // The picture counts as taken once it has an id above zero, the id later found in the
            // case's media.
            Assert.True(_app.WaitFor(() => tt.Pictures.Count == 1 && tt.Pictures[0].Id > 0), "pictures: " + tt.Pictures.Count);
            var id = tt.Pictures[0].Id;
            _app.Do(() => tt.SendPictureCommand.Execute(null));
            Assert.True(_app.WaitFor(() => { lock (Server) return c.Media.Contains(id); }), "media");
            // The server keeps all 48 bytes; once sent, the picture list is emptied and the status
            // view is shown again.
            lock (Server) Assert.Equal(48, Server.Media[id].Data.Length);
            Assert.Empty(tt.Pictures);
            Assert.True(tt.IsStatus);

            Tap("Share");
            var share = _app.ViewModel<ShareBreakdownViewModel>();
            // Selecting the second message shares its text, which Asked records.
            _app.Do(() => _app.Page.FindByName<ListView>("messagesList").SelectedItem = share.Messages[1]);
            Assert.Contains("share I will be late: my car broke down.", DorveNo.Phone.Services.Asked.All);
            // The patrol is posted while the share page is open. Going back returns to the same
            // follow-up view model instance.
            Operator(c.CidDos, "patrol", "{\"patrolId\":\"P-101\",\"lat\":50.86,\"lng\":4.35}");
            _app.Do(() => share.BackCommand.Execute(null));
            Assert.Same(tt, _app.ViewModel<TT>());
            // Back on the follow-up, the patrol's position is refreshed again (every 15 s on the map).
            _app.Do(() => tt.OpenTTMapCommand.Execute(null));
            Operator(c.CidDos, "patrol", "{\"lat\":50.848,\"lng\":4.357}");
            Assert.True(_app.WaitFor(() => tt.PatrolPosition.Latitude == 50.848, 20), "patrol: " + tt.PatrolPosition.Latitude);
            _app.Do(() => tt.OpenTTStatusCommand.Execute(null));

            Tap("Advice");
            Assert.IsType<DorveNo.Advices.Views.MainPage>(_app.Page);

            // The next start opens the stored case again.
            _app.Start(0, newUser: false);
            Assert.True(_app.WaitFor(() => _app.Page is MainTabbedPage), "page: " + _app.Page);
            Assert.True(_app.WaitFor(() => _app.ViewModel<TT>().StatusMessage == "We received your request"));
        }

        [Fact]
        public void ALatePatrolIsEscalatedThenTheMemberCancelsTheMissionWithAReason()
        {
            // The case is backdated 60 minutes with a patrol attached, which makes the escalation
            // button appear. Using it shows a message, hides the button and logs a call-back line
            // that carries the arrival time.
            var tt = FollowFromHome(LogIn(), 60, "{\"patrolId\":\"T-201\",\"lat\":50.95,\"lng\":4.40}");
            var c = OpenCase;
            Assert.True(_app.WaitFor(() => tt.IsEscalationVisible), "eta " + tt.ArrivalTime);
            _app.Do(() => tt.EscalationCommand.Execute(null));
            Assert.True(_app.WaitFor(() => _app.Messages.Contains("We have warned the patrol.")), string.Join("|", _app.Messages));
            Assert.False(tt.IsEscalationVisible);
            Assert.Contains(_app.Server.Log, l => l == "Call centre: call back " + Phone + " about case " + c.CidDos + ", patrol promised in " + tt.ArrivalTime + " min is late");

            _app.Do(() => tt.OpenTTCancelCommand.Execute(null));
            // The reason editor starts with the text "Your reason". Focus is set on and off around
            // the typing, through the renderer, as a user's edit would do.
            var editor = ((ContentView)tt.MainContent).FindByName<Editor>("FreeEntryEditor");
            Assert.Equal("Your reason", editor.Text);
            _app.Do(() => { ((IElementController)editor).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true); editor.Text = "A friend tows me"; ((IElementController)editor).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false); });
            // Cancelling without the checkbox leaves the case open; with the box ticked, the
            // cancel closes the case, returns home and clears the stored cidDos.
            _app.Do(() => tt.TTCancelCommand.Execute(null));
            Assert.False(c.Closed);
            _app.Do(() => tt.SelectIsCancelCheckboxCommand.Execute(null));
            _app.Do(() => tt.TTCancelCommand.Execute(null));

            Assert.True(_app.WaitFor(() => _app.Page is BellelioWeb), "page: " + _app.Page);
            Assert.True(c.Closed);
            Assert.Contains("Your assistance is cancelled.", _app.Messages);
            // The log line nests the app's cancel texts around the reason typed.
            Assert.Contains(_app.Server.Log, l => l == "Call centre: case " + c.CidDos + " cancelled by the member: Mission cancelled by the member: Cancelled in the app: A friend tows me");
            Assert.Null(_app.Shell.LoadPersistentProperty<string>("cidDos"));

            // The next case, opened at the next start: its patrol is not late, no escalation is offered.
            Operator(NewCase().CidDos, "patrol", "{\"patrolId\":\"T-201\",\"lat\":50.95,\"lng\":4.40}");
            _app.Start(0, newUser: false);
            Assert.True(_app.WaitFor(() => _app.Page is MainTabbedPage), "page: " + _app.Page);
            tt = _app.ViewModel<TT>();
            Assert.True(_app.WaitFor(() => tt.ArrivalTime > 0));
            _app.Settle();
            Assert.False(tt.IsEscalationVisible);
        }

        [Fact]
        public void CancellingAMissionTheOperatorEndedShowsTheErrorAndKeepsTheCase()
        {
            var tt = FollowFromHome(LogIn());
            var c = OpenCase;
            // The event is posted before the cancel attempt. The error message shows, and both the
            // follow-up page and the stored cidDos remain.
            Operator(c.CidDos, "events", "{\"eventType\":\"005B\"}");
            _app.Do(() => tt.OpenTTCancelCommand.Execute(null));
            _app.Do(() => tt.SelectIsCancelCheckboxCommand.Execute(null));
            _app.Do(() => tt.TTCancelCommand.Execute(null));

            Assert.True(_app.WaitFor(() => _app.Messages.Contains("Your assistance could not be cancelled. Please call us.")), string.Join("|", _app.Messages));
            Assert.IsType<MainTabbedPage>(_app.Page);
            Assert.Equal(c.CidDos, _app.Shell.LoadPersistentProperty<string>("cidDos"));
        }

        [Fact]
        public void TheTestersCaseFinderListsTheLatestCasesAndFindsOneByPhone()
        {
            LogIn();
            var older = NewCase("2-DEF-456");
            // The older case is closed and a second one opened, so the finder must list at least
            // two cases, including the closed one, sorted in descending order.
            lock (Server) older.Closed = true;
            var c = NewCase();
            _app.OpenMenuEntry("enterIncidentID");
            Assert.IsType<GetCidDos>(_app.Page);
            var finder = _app.ViewModel<GetCidDosViewModel>();
            Assert.True(_app.WaitFor(() => finder.CidDosList?.Count >= 2));
            Assert.Equal(finder.CidDosList.OrderByDescending(x => x), finder.CidDosList);
            Assert.Contains(older.CidDos, finder.CidDosList);

            // Using the finder's initial case number is rejected, and the page stays.
            _app.Do(() => finder.UseCidDos.Execute(null));
            Assert.Contains("This case number is not valid.", _app.Messages);
            Assert.IsType<GetCidDos>(_app.Page);
            // An unknown number is rejected, and the case number field is reset to the current
            // year followed by "BE".
            _app.Do(() => { finder.PhoneNumber = "+32470999999"; finder.UsePhone.Execute(null); });
            Assert.Contains("This phone number is not valid.", _app.Messages);
            Assert.Equal(DateTime.Now.Year + "BE", finder.CidDos);
            Assert.IsType<GetCidDos>(_app.Page);

            // The tester's number finds the open case. The follow-up opens in tester mode and
            // stores that case's cidDos.
            _app.Do(() => { finder.PhoneNumber = Phone; finder.UsePhone.Execute(null); });
            Assert.True(_app.WaitFor(() => _app.Page is MainTabbedPage), "page: " + _app.Page);
            var tt = _app.ViewModel<TT>();
            Assert.True(tt.IsTester);
            Assert.True(_app.WaitFor(() => tt.StatusMessage == "We received your request"));
            Assert.Equal(c.CidDos, _app.Shell.LoadPersistentProperty<string>("cidDos"));
        }

        [Fact]
        public void InterventionReportsOfTheUsersPlatesAreListedAndOpenedFromTheMenuOrANotification()
        {
            // The tester's car is given the plate of the first case, so only that case belongs to
            // the member. The list is empty before any case exists.
            lock (Server) _tester.Profile["Vehicles"][0]["licencePlate"] = "1-IDS-045";
            LogIn();
            _app.OpenMenuEntry("Interventions");
            var list = _app.ViewModel<DorveNo.Vehicles.ViewModels.MainPageViewModel>();
            Assert.True(_app.WaitFor(() => list.IsListEmpty));

            var mine = NewCase("1-IDS-045");
            var other = NewCase("9-ZZZ-999");
            Operator(mine.CidDos, "patrol", "{\"patrolId\":\"P-102\",\"lat\":50.85,\"lng\":4.36}");
            Operator(other.CidDos, "patrol", "{\"patrolId\":\"P-101\",\"lat\":50.85,\"lng\":4.36}");
            Operator(mine.CidDos, "events", "{\"eventType\":\"005B\"}");
            // A type 4 notification carrying the case number is added. Selecting it in the
            // notifications list opens the report detail.
            lock (Server) Server.Notify(_tester, 4, "Your intervention report", "The report of your assistance is ready.", mine.CidDos);
            _app.OpenMenuEntry("NotificationsList");
            var notifications = _app.ViewModel<DorveNo.Notifications.ViewModels.MainPageViewModel>();
            Assert.True(_app.WaitFor(() => notifications.NotificationHistories?.Count > 0));
            _app.Do(() => _app.Page.FindByName<ListView>("notifList").SelectedItem = notifications.NotificationHistories.SelectMany(g => g).First(n => n.Type == 4));

            Assert.True(_app.WaitFor(() => _app.Page is DorveNo.Interventions.Views.InterventionReportDetail), "page: " + _app.Page);
            // The detail and the report list share one view model type. Its model text joins model
            // and brand, and after back its list holds only the case on the member's plate.
            var detail = _app.ViewModel<DorveNo.Vehicles.ViewModels.MainPageViewModel>();
            Assert.Equal(mine.CidDos, detail.ClaimDetail.claimId);
            Assert.Equal("Golf - Volkswagen", detail.CarModel);
            Assert.Equal("Marie Dubois", detail.TechnitianName);
            _app.Do(() => detail.BackCommand.Execute(null));
            Assert.IsType<DorveNo.Interventions.Views.MainPage>(_app.Page);
            Assert.Equal(new[] { mine.CidDos }, detail.ClaimList.Select(x => x.claimId));
            Assert.False(detail.IsListEmpty);
            // Selecting the list's single claim opens the detail again.
            _app.Do(() => Descendants(_app.Page).OfType<ListView>().Single().SelectedItem = detail.ClaimList[0]);
            Assert.IsType<DorveNo.Interventions.Views.InterventionReportDetail>(_app.Page);
        }

        [Fact]
        public void ALoginWithAnExpiredServiceTokenGoesHomeInsteadOfFollowingCase401()
        {
            LogIn();
            lock (Server)
                foreach (var t in Server.Tokens.Values.Where(t => t.Kind == "touring").ToList()) Server.Tokens.Remove(t.Value);
            _app.Do(() => _app.Menu.ProfileCommand.Execute(null));
            // Set directly here; Dispose clears it.
            Dialogs.Answerer = d => d.Buttons[0];
            _app.Do(() => _app.ViewModel<DorveNo.Profile.ViewModels.MyProfileViewModel>().LogoutCommand.Execute(null));
            Assert.True(_app.WaitFor(() => _app.Page is DorveNo.Onboarding.Views.Login), "page: " + _app.Page);

            var login = _app.ViewModel<LoginViewModel>();
            _app.Do(() => { login.Email = "tester@example.com"; login.Password = "Tester123!"; login.Signin.Execute(null); });
            Assert.True(_app.WaitFor(() => _app.Page is BellelioWeb), "page: " + _app.Page);
            // The new login reaches home and stores no cidDos.
            Assert.Null(_app.Shell.LoadPersistentProperty<string>("cidDos"));
        }
    }
}
