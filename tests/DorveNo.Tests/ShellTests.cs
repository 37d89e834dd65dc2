/*
 * Drives the phone shell end to end against the fixture's in-process server State. It covers where
 * a start lands and how the branding (white label) is fetched, cached and checked again on resume.
 * It also covers version gating, the side menu, pages that need a login, push notifications, app
 * links and cached travel content. Each test seeds or edits the shared State, starts the app with
 * an edition number (0 or 1) and a newUser flag, acts through Tap, Menu and Answer, then asserts
 * on pages, shell properties, the Asked record and the server log. State a test changes is put
 * back in finally blocks, because every test of the collection sees the same State,
 * Application.Current and static Dialogs hook.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using DorveNo.Backend;
using DorveNo.Common.Classes;
using Button = Xamarin.Forms.Button;
using DorveNo.Common.Enums;
using DorveNo.Common.Helpers;
using DorveNo.Common.Interfaces;
using DorveNo.DataTransferObjects.DTO.Travel;
using DorveNo.DataTransferObjects.DTO.Travel.Hozint;
using DorveNo.Onboarding.ViewModels;
using DorveNo.Onboarding.Views;
using DorveNo.Operations.Profile;
using DorveNo.Phone;
using DorveNo.Phone.Services;
using DorveNo.Views;
using Xamarin.Forms;
using Xunit;

namespace DorveNo.Tests
{
    /// <summary>
    /// Classes in the "App" collection run one after another and receive one shared AppFixture.
    /// These tests need that, since they all change one server State and one running app.
    /// </summary>
    [Collection("App")]
    public class ShellTests
    {
        /// <summary>
        /// The member's verified number. The case test opens its case with this same number, so the
        /// app, started as this member, finds that case.
        /// </summary>
        const string Phone = "+32470999016";
        readonly AppFixture _app;
        /// <summary>
        /// The server's State serves both as data and as the lock object. Edits below take
        /// lock(_st), and two tests hold its monitor to keep a start waiting.
        /// </summary>
        readonly State _st;

        public ShellTests(AppFixture app)
        {
            _app = app;
            _st = app.Server.State;
        }

        // A tester account with a verified phone, as an operator sets one up.
        User Member()
        {
            // The lookup and the creation happen under one lock, so two calls can't create the
            // account twice. An account found by the lookup is returned as it stands, so the
            // tester flag and skin below are set only when it is first created.
            lock (_st)
            {
                var u = _st.UserByEmail("shell@example.com");
                if (u != null) return u;
                // The password goes as the second argument; SignIn and the push test log in with
                // the same one.
                u = _st.CreateUser(new JsonObject { ["Email"] = "shell@example.com", ["FirstName"] = "Sam", ["LastName"] = "Shell", ["LanguageId"] = 0,
                    ["Phones"] = new JsonArray(new JsonObject { ["number"] = Phone, ["isVerified"] = 1 }) }, "Shell123!");
                u.Profile["IsTester"] = true;
                u.Profile["Skins"] = new JsonArray(new JsonObject { ["Id"] = 1, ["Name"] = "Touring", ["Source"] = "Touring" });
                return u;
            }
        }

        // A first run of the phone that ends signed in (the session kept as the login keeps it); the next Start finds it.
        void SignIn()
        {
            // Member runs first so the login below has an account, and Start(0) is a fresh run of
            // edition 0 into which the session is then written.
            Member();
            _app.Start(0);
            // Login and GetProfile are awaited synchronously with .Result. A rejected login
            // surfaces here as an AggregateException and fails the test.
            var token = ProfileOperations.Login("shell@example.com", "Shell123!", 0).Result;
            var profile = ProfileOperations.GetProfile(token).Result;
            // The user is set before the token, inside one Do on the app's side. The true flag is
            // the same one the logout test passes when it reads the token back.
            _app.Do(() => { _app.Shell.SetUser(profile); _app.Shell.SetUserToken(token, true); });
        }

        // Changes the server's white label 0 for one test, then puts it back.
        void WithWhiteLabel(Action<JsonNode> change, Action run)
        {
            // The snapshot is deep-cloned so that edits made by change or run don't reach it.
            var saved = _st.WhiteLabels.First(w => w.Id == 0).Settings.DeepClone();
            // The restore runs even when run fails. Each snapshot value is cloned again before it
            // is written back, because a System.Text.Json node that already has a parent can't be
            // attached to a second one. Keys that change adds and the snapshot lacks are left in
            // place.
            try { _st.EditWhiteLabel(0, change); run(); }
            finally { _st.EditWhiteLabel(0, s => { foreach (var p in saved.AsObject()) s[p.Key] = p.Value?.DeepClone(); }); }
        }

        // Taps what shows the text or AutomationId on the visible page (the drawer when open), as a finger does.
        void Tap(string text) => _app.Do(() =>
        {
            // First throws when nothing on the visible page matches, which fails the test at the
            // tap. Menu entries are found by their AutomationId, which carries module ids such as
            // "RateApp"; other targets are found by the text of a Button or Label.
            var target = All(ScreenReader.VisiblePage()).First(e => e.AutomationId == text || ((e as Button)?.Text ?? (e as Label)?.Text) == text);
            // From the match, the loop climbs through the parents to the first Button, which is
            // clicked, or to the first View with a TapGestureRecognizer, which is tapped. Tapping
            // a label inside a tappable row therefore acts on the row.
            for (var e = target; ; e = e.Parent)
            {
                if (e is Button b) { b.SendClicked(); return; }
                if ((e as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is TapGestureRecognizer t) { t.SendTapped((View)e); return; }
            }
        });

        /// <summary>
        /// A pre-order walk that yields the element itself first. Each level's children are copied
        /// with ToArray before the recursion.
        /// </summary>
        static IEnumerable<Element> All(Element e) => new[] { e }.Concat(((IElementController)e).LogicalChildren.ToArray().SelectMany(All));

        /// <summary>
        /// Opening the drawer makes it the part that Tap searches. The tests open it again before
        /// every menu tap.
        /// </summary>
        void Menu() => _app.Do(() => _app.Shell.PagesManager.MasterDetailPage.IsPresented = true);

        void ToLogin()
        {
            // Taps the language button, then advances the onboarding carousel until its view model
            // is no longer the current one, which leaves the login page shown. Unlike
            // _app.ToLogin(), this returns nothing.
            Tap("English");
            while (_app.ViewModel<CarouselPageViewModel>() is CarouselPageViewModel carousel)
                _app.Do(() => carousel.NextScreen.Execute(null));
        }

        static void Answer(Func<ShownDialog, string> answerer, Action run)
        {
            // The static hook answers every dialog shown during run; d => d.Buttons[0], for
            // example, picks the first button. It is cleared in finally so a later test isn't
            // answered by this one's choice.
            Dialogs.Answerer = answerer;
            try { run(); } finally { Dialogs.Answerer = null; }
        }

        [Fact]
        public void AStoredSessionWaitsOnLoadingResourcesUntilTheBrandingArrivesThenOpensHome()
        {
            // SignIn leaves a stored session, so the start below passes newUser: false and goes
            // past onboarding.
            SignIn();
            Task start;
            // While this thread holds the State's monitor, the start on the other task is expected
            // to stay on LoadingResources. Releasing the monitor lets it finish.
            Monitor.Enter(_st);
            try
            {
                start = Task.Run(() => _app.Start(0, newUser: false));
                Assert.True(_app.WaitFor(() => ScreenReader.VisiblePage() is LoadingResources));
            }
            finally { Monitor.Exit(_st); }
            // Wait rethrows any failure of Start, wrapped in an AggregateException.
            start.Wait();

            // Home is a MasterDetail at the root of the navigation page, with the sliding menu as
            // master and the map page as detail, and the member's first name appears as a button
            // line in the menu.
            var home = Assert.IsType<MasterDetail>(((NavigationPage)Application.Current.MainPage).RootPage);
            Assert.IsType<SlidingMenu>(home.Master);
            Assert.IsType<DorveNo.Map.Views.BellelioWeb>(_app.Page);
            Assert.Contains(ScreenReader.Lines(home.Master), l => l.Trim() == "Button: Sam");
        }

        [Fact]
        public void AStoredCaseNumberOfAnOpenCaseLeadsToTrackAndTrace()
        {
            SignIn();
            Case open;
            // The case is opened for the member's phone, with null as the second argument.
            lock (_st) open = _st.OpenCase(new JsonObject { ["phoneNumber"] = new JsonObject { ["number"] = Phone }, ["origin"] = "APP" }, null);
            // The finally closes the case, so later tests in the collection don't find it open for
            // this phone.
            try
            {
                // cidDos is persisted before the start, which must then route straight to the
                // follow-up tabs and keep the same value.
                _app.Do(() => _app.Shell.SavePersistentProperty("cidDos", open.CidDos));
                _app.Start(0, newUser: false);

                Assert.True(_app.WaitFor(() => _app.Shell.PagesManager.CurrentPage is DorveNo.TrackAndTrace.Views.MainTabbedPage));
                Assert.Equal(open.CidDos, _app.Shell.GetApplicationProperty("cidDos"));
            }
            finally { open.Closed = true; }
        }

        [Fact]
        public void TheTravelEditionHasTheSixCommonModulesOnlyAndOpensHomeAfterALoginAndAtTheNextStart()
        {
            // The travel account is created only once across the collection, under the lock.
            // Edition 1 starts on the language page like edition 0.
            lock (_st)
                if (_st.UserByEmail("travel@example.com") == null)
                    _st.CreateUser(new JsonObject { ["Email"] = "travel@example.com", ["FirstName"] = "Tia", ["LastName"] = "Travel", ["LanguageId"] = 0 }, "Travel123!");
            _app.Start(1);
            Assert.IsType<LanguagePage>(_app.Page);
            // Each module is instantiated to read its title, and the titles must match this list
            // in count and order.
            Assert.Equal(new[] { "Onboarding", "Profile", "TouringServicesMin", "TermsAndConditions", "Call", "MyApps" },
                _app.Shell.ModulesManager.ModulesInfo.Select(m => ((MobileFabric.Infrastructure.Classes.AppModule)_app.Shell.ModulesManager.InstanciateAppModule(m)).Title));

            // The fixture's ToLogin returns the login view model. Home is checked right after
            // Signin without WaitFor, so the sign-in must have reached home by the time Do
            // returns.
            var login = _app.ToLogin();
            _app.Do(() => { login.Email = "travel@example.com"; login.Password = "Travel123!"; login.Signin.Execute(null); });
            Assert.IsType<MasterDetail>(((NavigationPage)Application.Current.MainPage).RootPage);

            // At the next start the menu waits for the branding, then the profile is refreshed in the background.
            lock (_st) _st.UserByEmail("travel@example.com").Profile["FirstName"] = "Tiana";
            Task start;
            // The same hold on the State as in the first test. The first name changed just before
            // is seen only after the start, through the background refresh that the wait below
            // polls for.
            Monitor.Enter(_st);
            try
            {
                start = Task.Run(() => _app.Start(1, newUser: false));
                Assert.True(_app.WaitFor(() => ScreenReader.VisiblePage() is LoadingResources));
            }
            finally { Monitor.Exit(_st); }
            start.Wait();
            Assert.IsType<MasterDetail>(((NavigationPage)Application.Current.MainPage).RootPage);
            Assert.True(_app.WaitFor(() => _app.Shell.GetUser<DorveNo.DataTransferObjects.DTO.LorreVikProfile>().FirstName == "Tiana"));
            Menu();
            // "Call" is matched by its text in the open drawer and must open the call module's
            // page.
            Tap("Call");
            Assert.IsType<DorveNo.Call.Views.MainPage>(_app.Shell.PagesManager.CurrentPage);
        }

        [Fact]
        public void BrandingIsDownloadedAgainOnResumeOnlyWhenTheServerChangedItAndAnInactiveAppIsBlocked()
        {
            // The change does nothing; it is there so the edits made inside are undone when the
            // test ends.
            WithWhiteLabel(s => { }, () =>
            {
                _app.Start(0);
                var first = _app.Page;
                var settings = ((IWhiteLabelSettings)_app.Shell).WhiteLabelSettings;

                // A resume with the branding unchanged keeps the very same page and settings
                // objects.
                DeviceSetup.Resume();
                _app.Settle();
                Assert.Same(first, _app.Page);
                Assert.Same(settings, ((IWhiteLabelSettings)_app.Shell).WhiteLabelSettings);

                // After the call number changes on the server, a resume must bring up a new
                // LanguagePage whose settings carry the new number.
                _st.EditWhiteLabel(0, s => s["global"]["application"]["callNumber"] = "+3220001616");
                DeviceSetup.Resume();
                Assert.True(_app.WaitFor(() => _app.Page is LanguagePage && _app.Page != first));
                Assert.Equal("+3220001616", ((IWhiteLabelSettings)_app.Shell).WhiteLabelSettings.global.application.callNumber);

                // With appActive set to false, a resume ends on AppInactive.
                _st.EditWhiteLabel(0, s => s["global"]["options"]["appActive"] = false);
                DeviceSetup.Resume();
                Assert.True(_app.WaitFor(() => _app.Page is AppInactive));
            });
        }

        [Fact]
        public void OfflineTheAppStartsOnTheBrandingCachedByTheLastRun()
        {
            _app.Start(0);
            // The first start runs online and leaves its branding cached. The variable is set only
            // for the second start and removed in finally so it doesn't reach later tests; the
            // start still reaches LanguagePage and reads origin "APP" from the cache.
            Environment.SetEnvironmentVariable("DORVENO_OFFLINE", "1");
            try { _app.Start(0, newUser: false); }
            finally { Environment.SetEnvironmentVariable("DORVENO_OFFLINE", null); }

            Assert.IsType<LanguagePage>(_app.Page);
            Assert.Equal("APP", ((IWhiteLabelSettings)_app.Shell).WhiteLabelSettings.global.application.origin);
        }

        [Fact]
        public void BelowTheLatestVersionAnUpdateIsProposedOnceAndBelowTheMinimumTheAppIsBlocked()
        {
            // Raising the latest version puts the app below it. The first tap on English then
            // proposes the update, and answering with the first button asks for the store.
            WithWhiteLabel(s => s["global"]["versioning"]["androidLastVersion"] = "1.1.0", () =>
            {
                _app.Start(0);
                Asked.Clear();
                Answer(d => d.Buttons[0], () => Tap("English"));
                Assert.Equal("A new version of the app is available. We recommend that you update it.", Dialogs.Last?.Message);
                Assert.Contains("open store touringAssist", Asked.All);

                // The second start of the same installation doesn't propose the update again and
                // goes on to the carousel.
                _app.Start(0, newUser: false);
                Tap("English");
                Assert.Empty(Dialogs.Shown);
                Assert.IsType<DorveNo.Onboarding.Views.CarouselPage>(_app.Page);
            });

            // White label AG (1) asks for 2.0.0; white label 0 does not, so AG's settings are the ones read.
            lock (_st) _st.WhiteLabels.Add(new WhiteLabel { Id = 1, Modified = DateTime.UtcNow, Settings = _st.WhiteLabels.First(w => w.Id == 0).Settings.DeepClone() });
            try
            {
                // Both versions of the added label are raised to 2.0.0, so the app is also below
                // the minimum. The start with AG then stops on MandatoryUpdate, whose Download
                // button asks for the store; the finally removes the added label.
                _st.EditWhiteLabel(1, s => { s["global"]["versioning"]["androidLastVersion"] = "2.0.0"; s["global"]["versioning"]["androidMinimumVersionRequired"] = "2.0.0"; });
                _app.Start(0, WhiteLabelIdentifiers.AG);
                Tap("English");
                Assert.True(_app.WaitFor(() => _app.Page is MandatoryUpdate));
                Asked.Clear();
                Tap("Download");
                Assert.Contains("open store touringAssist", Asked.All);
            }
            finally { lock (_st) _st.WhiteLabels.RemoveAll(w => w.Id == 1); }
        }

        [Fact]
        public void TheMenuListsTheModulesTheWhiteLabelAllowsInOrderAndEachEntryOpensItsPage()
        {
            var allowed = new[] { "userFeedback", "RateApp", "practicalAdviceMin", "Homepage", "MyVehiclesMin" };
            // Every menuItem of the white label is flagged, and only the ids in allowed are set to
            // load in the menu.
            WithWhiteLabel(s => { foreach (var m in s["menuItems"].AsArray()) m["isToLoadInMenu"] = allowed.Contains((string)m["moduleId"]); }, () =>
            {
                SignIn();
                _app.Start(0, newUser: false);
                var entries = ((StackLayout)_app.Shell.PagesManager.MasterDetailPage.Master.FindByName("MenuItems")).Children;
                // The entries follow the white label's own order, not the order of allowed:
                // Homepage comes first and userFeedback last.
                Assert.Equal(new[] { "Homepage", "MyVehiclesMin", "practicalAdviceMin", "RateApp", "userFeedback" }, entries.Select(e => e.AutomationId));
                Assert.Equal(new[] { "Home", "My vehicles", "Practical advice", "Rate the app", "Feedback" }, entries.Select(e => All(e).OfType<Label>().First().Text));

                // Terms and conditions and the profile entry, found by the first name, are not in
                // allowed but are tapped as well. After each tap, back and Settle return to home
                // before the drawer is opened again.
                foreach (var (entry, page) in new[] { ("MyVehiclesMin", typeof(DorveNo.Vehicles.Views.MyVehicles)), ("practicalAdviceMin", typeof(DorveNo.Advices.Views.MainPage)),
                    ("userFeedback", typeof(DorveNo.UserFeedback.Views.MainPage)), ("Terms and conditions", typeof(DorveNo.Terms.Views.MainPage)), ("Sam", typeof(DorveNo.Profile.Views.MyProfile)) })
                {
                    Menu();
                    Tap(entry);
                    Assert.IsType(page, _app.Shell.PagesManager.CurrentPage);
                    DeviceSetup.PressBack();
                    _app.Settle();
                }
                Menu();
                Asked.Clear();
                // Rate the app doesn't change the page: it asks for a store review and leaves home
                // shown.
                Tap("RateApp");
                Assert.Contains("open store review 1000000000 example.roadside.app", Asked.All);
                Assert.IsType<DorveNo.Map.Views.BellelioWeb>(_app.Page);
            });
        }

        [Fact]
        public void APageThatNeedsALoginAsksForItAndLogoutEndsTheSession()
        {
            // Starts as a new user, reaches the login page and goes home without signing in.
            _app.Start(0);
            ToLogin();
            _app.Do(() => _app.ViewModel<LoginViewModel>().GoHomeCommand.Execute(null));
            Menu();
            // With no answerer set, the login prompt is only shown and home stays. The practical
            // advice entry opens without a login.
            Tap("MyVehiclesMin");
            Assert.Equal("Please log in to use this feature.", Dialogs.Last.Message);
            Assert.IsType<DorveNo.Map.Views.BellelioWeb>(_app.Page);
            Menu();
            Tap("practicalAdviceMin");
            Assert.IsType<DorveNo.Advices.Views.MainPage>(_app.Page);
            DeviceSetup.PressBack();
            _app.Settle();
            Menu();
            // Answering the same prompt with its first button leads to the Login page.
            Answer(d => d.Buttons[0], () => Tap("MyVehiclesMin"));
            Assert.True(_app.WaitFor(() => _app.Page is Login));

            SignIn();
            _app.Start(0, newUser: false);
            Menu();
            Tap("Sam");
            // Logout is confirmed with the first button. Afterwards no token is kept, so the next
            // start is a new user's start on LanguagePage.
            Answer(d => d.Buttons[0], () => _app.Do(() => _app.ViewModel<DorveNo.Profile.ViewModels.MyProfileViewModel>().LogoutCommand.Execute(null)));
            Assert.True(_app.WaitFor(() => _app.Page is Login));
            Assert.Null(_app.Shell.GetUserToken(true));
            _app.Start(0, newUser: false);
            Assert.IsType<LanguagePage>(_app.Page);
        }

        [Fact]
        public void ThePushTokenIsSentOnceSignedInAndAPushIsShownAsADialog()
        {
            var member = Member();
            _app.Start(0);
            var app = (App)Application.Current;
            // The handler does what the platform subscription would: when the app asks for push,
            // it saves the token and tries to send it.
            app.PushNotificationSubscriptionRequested += (s, e) => { App.SaveNotificationToken("tok-16"); App.TryToSendNotificationToken(); };
            ToLogin();
            // Saving an empty token keeps the one already saved. Before the login, the token stays
            // on the phone and the member has no device carrying it.
            App.SaveNotificationToken("");
            Assert.Equal("tok-16", App.GetNotificationToken());
            Assert.DoesNotContain(member.Devices, d => (string)d["NotificationToken"] == "tok-16");

            var login = _app.ViewModel<LoginViewModel>();
            _app.Do(() => { login.Email = "shell@example.com"; login.Password = "Shell123!"; login.Signin.Execute(null); });
            // After signing in, the token reaches the server, which is read under the lock, and
            // exactly one device of the member carries it.
            Assert.True(_app.WaitFor(() => { lock (_st) return member.Devices.Any(d => (string)d["NotificationToken"] == "tok-16"); }));
            var device = Assert.Single(member.Devices, d => (string)d["NotificationToken"] == "tok-16");
            Assert.Equal("Android", (string)device["OS"]);

            // A report added on the server is pushed to that device, as the log line shows. Handed
            // to the app, the push is shown as a dialog with OK and Cancel, and the first-button
            // answer accepts it.
            _st.AddNotificationReport(member, new JsonObject { ["TextEN"] = "Your trip to France starts tomorrow", ["IdTrip"] = 5, ["Type"] = 1 });
            Assert.Contains("Push to Android device tok-16: Your trip to France starts tomorrow [NotificationReport 5]", _app.Server.Log);
            Answer(d => d.Buttons[0], () => _app.Do(() => app.TakeActionAfterPushNotif(new NotificationParameters { Title = "Travel", Message = "Your trip to France starts tomorrow" })));
            Assert.Equal("Travel: Your trip to France starts tomorrow [OK | Cancel]", _app.Shell.Dialogs.Last().ToString());
            Assert.True(_app.Shell.Dialogs.Last().Accepted);
        }

        [Fact]
        public void ATripStartsSoonPushTakesASignedInUserBackHomeAndIsDroppedOtherwise()
        {
            var trip = new PushNotificationParameters { customParamType = "TripStartsSoon", customParamId = "7" };
            _app.Start(0);
            // Without a session, the push is dropped: no trip property is stored and only the
            // login prompt appears.
            _app.Do(() => ((App)Application.Current).LoadTripStartsSoonFromNotif(trip));
            Assert.Null(_app.Shell.GetApplicationProperty("TripStartsSoon"));
            Assert.Equal("Please log in to use this feature.", Dialogs.Last.Message);

            SignIn();
            _app.Start(0, newUser: false);
            var app = (App)Application.Current;
            var raised = 0;
            // The handler is added to the App of the signed-in start and counts how many pushes
            // lead to the trip.
            app.TripStartsSoonGoToTrip += (s, e) => raised++;
            _app.Do(() => app.LoadTripStartsSoonFromNotif(trip));
            Assert.Equal(1, raised);
            Assert.Equal("7", _app.Shell.GetApplicationProperty("TripStartsSoon"));

            Menu();
            Tap("MyVehiclesMin");
            _app.Do(() => _app.ViewModel<DorveNo.Vehicles.ViewModels.MyVehiclesViewModel>().AddVehicleCommand.Execute(null));
            // The add-vehicle page makes three pages on the stack. A second push, for trip "8",
            // pops back to the single home page and stores "8", while the count stays at one.
            Assert.Equal(3, _app.Shell.PagesManager.Pages.Count);
            _app.Do(() => app.LoadTripStartsSoonFromNotif(new PushNotificationParameters { customParamType = "TripStartsSoon", customParamId = "8" }));
            Assert.IsType<DorveNo.Map.Views.BellelioWeb>(_app.Page);
            Assert.Single(_app.Shell.PagesManager.Pages);
            Assert.Equal("8", _app.Shell.GetApplicationProperty("TripStartsSoon"));
            Assert.Equal(1, raised);
        }

        [Fact]
        public void AnAppLinkWithACodeRaisesTheItsmeEventAndOneWithoutIsIgnored()
        {
            _app.Start(0);
            // Senders of ItsMeEvent are collected in order; the finally clears the static
            // deepLinking for later tests.
            var raised = new List<object>();
            ((IDeepLinking)_app.Shell).ItsMeEvent += (s, e) => raised.Add(s);
            try
            {
                // A link with a code raises the event once, with a true sender, and keeps the code
                // on ContextHelper.deepLinking. A link carrying only an error raises nothing more.
                _app.Do(() => Application.Current.SendOnAppLinkRequestReceived(new Uri("dorveno://itsme?code=ab12&state=x")));
                Assert.Equal(new object[] { true }, raised);
                Assert.Equal("ab12", ContextHelper.deepLinking.code);

                _app.Do(() => Application.Current.SendOnAppLinkRequestReceived(new Uri("dorveno://itsme?error=denied")));
                Assert.Single(raised);
            }
            finally { ContextHelper.deepLinking = null; }
        }

        [Fact]
        public void TravelContentIsCachedAtStartAndRefreshedOnResumeWhenThePlatformAsks()
        {
            _app.Start(1);
            // Edition 1 caches these five keys at start, and the wait passes once all of them are
            // set.
            Assert.True(_app.WaitFor(() => new[] { "ReportsHozintKey", "NoReportsHozintKey", "Countries", "InfosPage", "Guides" }.All(k => _app.Shell.GetApplicationProperty(k) != null)));
            Assert.Equal(new[] { "Belgium", "France", "Spain" }, _app.Shell.LoadPersistentProperty<List<Country>>("Countries").Select(c => c.name));
            Assert.Equal(new[] { "Driving in France", "Driving in Spain" }, _app.Shell.LoadPersistentProperty<List<SurvivalGuide>>("Guides").Select(g => g.Title));
            Assert.Contains(_app.Shell.LoadPersistentProperty<List<Report>>("NoReportsHozintKey"), r => r.ID == 201);

            // Reads the live collection on each call, so a refresh that replaces it is seen.
            ObservableCollection<Report> Own() => (ObservableCollection<Report>)_app.Shell.GetApplicationProperty("NoReportsHozintKey");
            // The added report exists only on the server. A plain resume leaves the cached list
            // without it, and only after the on-resume flag is set does a resume fetch it.
            lock (_st) _st.Reports["216"] = new JsonObject { ["ID"] = 216, ["hozint"] = false, ["title"] = "Bridge closed in Ghent" };
            try
            {
                DeviceSetup.Resume();
                _app.Settle();
                Assert.DoesNotContain(Own(), r => r.ID == 216);

                _app.Shell.SetApplicationProperty("MustCallHozintWebServicesOnResume", true);
                DeviceSetup.Resume();
                Assert.True(_app.WaitFor(() => Own().Any(r => r.ID == 216)));
            }
            finally { lock (_st) _st.Reports.Remove("216"); }
        }
    }
}
