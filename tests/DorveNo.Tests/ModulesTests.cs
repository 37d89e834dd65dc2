/*
 * Each test starts the app through the shared AppFixture and usually signs in as one tester
 * account that lives in the in-process backend's State. It opens modules from the sliding menu and
 * then checks both the view models on screen and what the server recorded. Every read or change of
 * the server State is made while holding its lock. The State outlives each test, so the account,
 * its favourite dealer and its notifications carry over from one test to the next. User must run
 * before signing in, because the server only knows the account once User has created it.
 */
using System.Linq;
using System.Text.Json.Nodes;
using DorveNo.Common.Classes;
using DorveNo.Common.Interfaces;
using DorveNo.Phone.Services;
using DorveNo.Onboarding.ViewModels;
using DorveNo.Onboarding.Views;
using DorveNo.Phone;
using Xamarin.Forms;
using Xunit;

namespace DorveNo.Tests
{
    /// <summary>Advice, notifications, favourite dealer, services, my apps, FlyZen, feedback, support and report details.</summary>
    [Collection("App")]
    public class ModulesTests
    {
        /// <summary>
        /// One account serves every test: User creates it once and then finds it again by this
        /// email.
        /// </summary>
        const string Email = "modules@example.com", Password = "Modules123!";
        /// <summary>
        /// The fixture, and with it the backend server, is shared by the whole "App" collection.
        /// Test parallelisation is turned off for the assembly, so these tests never run at the
        /// same time.
        /// </summary>
        readonly AppFixture _app;

        public ModulesTests(AppFixture app)
        {
            _app = app;
        }

        /// <summary>A new phone: English, through the intro to Login.</summary>
        LoginViewModel ToLogin(int edition = 0)
        {
            // Start's default newUser gives the app an empty data folder, so the language page and
            // the carousel come up again before Login.
            _app.Start(edition);
            return _app.ToLogin();
        }

        /// <summary>
        /// A tester who verified a phone earlier (the account is on the server) signs in on a new phone and lands on home.
        /// </summary>
        void LogIn()
        {
            User();
            var login = ToLogin();
            // All three steps run in one UI-thread action, so Signin sees both fields set. Do then
            // waits until the app settles.
            _app.Do(() => { login.Email = Email; login.Password = Password; login.Signin.Execute(null); });
            // A MasterDetailPage means the home page with its sliding menu is up. On failure,
            // ScreenReader.Read() shows what is on screen instead.
            Assert.True(_app.WaitFor(() => _app.Shell.PagesManager.MasterDetailPage != null), ScreenReader.Read());
            // Settles once more so home has finished loading before the test opens the menu.
            _app.Settle();
        }

        /// <summary>The tester's account on the server, with the phone verified earlier.</summary>
        Backend.User User()
        {
            var st = _app.Server.State;
            // The lock is a Monitor, so it can be taken again: test 898 calls User while already
            // holding it.
            lock (st)
            {
                var u = st.UserByEmail(Email);
                // IsTester is set only when the account is first created. An account that is
                // already there is returned as it is.
                if (u == null)
                    (u = st.CreateUser(new JsonObject { ["Email"] = Email, ["FirstName"] = "Mod", ["LastName"] = "Tester", ["LanguageId"] = 0,
                        ["Phones"] = new JsonArray(new JsonObject { ["number"] = "0470151515", ["isVerified"] = 1 }) }, Password)).Profile["IsTester"] = true;
                return u;
            }
        }

        [Fact]
        public void AdviceShowsSixCardsFromTheMenuAndFromHome()
        {
            LogIn();
            _app.OpenMenuEntry("practicalAdviceMin");

            var advice = _app.ViewModel<Advices.ViewModels.MainPageViewModel>();
            // Six different titles, each with an icon.
            Assert.Equal(6, advice.AdviceList.Select(a => a.Title).Distinct().Count());
            Assert.All(advice.AdviceList, a => Assert.NotNull(a.Icon));
            // Six NextScreen steps land on the last card (index 5), and one more leaves advice for
            // the home map page.
            for (int i = 0; i < 6; i++)
                _app.Do(() => advice.NextScreen.Execute(null));
            Assert.Equal(advice.AdviceList[5], advice.SelectedAdviceItem);
            _app.Do(() => advice.NextScreen.Execute(null));
            Assert.IsType<Map.Views.BellelioWeb>(_app.Page);

            // GrayButtonAction on the home map's view model opens advice from home.
            _app.Do(() => _app.ViewModel<Map.ViewModels.MainPageViewModel>().GrayButtonAction.Execute(null));
            Assert.IsType<Advices.Views.MainPage>(_app.Page);
        }

        [Fact]
        public void NotificationsListTheUnreadFirstAndATapOpensItsScreenAndMarksItRead()
        {
            LogIn();
            var st = _app.Server.State;
            Backend.PushNotification pushed;
            lock (st)
            {
                // This one is created already read, and its CreationDate is moved back a day so it
                // is older than the one pushed next.
                st.Notify(st.UserByEmail(Email), 3, "Earlier case", "The patrol has left.", unread: false).CreationDate -= System.TimeSpan.FromDays(1);
                pushed = st.Notify(st.UserByEmail(Email), 1, "Your profile", "Please check your phone number.");
            }
            _app.OpenMenuEntry("NotificationsList");

            var vm = _app.ViewModel<Notifications.ViewModels.MainPageViewModel>();
            // The list loads asynchronously, so the test waits for it to be filled.
            Assert.True(_app.WaitFor(() => vm.NotificationHistories != null));
            var unread = vm.NotificationHistories.First();
            // The groups are keyed by unread state, and the unread group (Key true) comes first.
            Assert.True(unread.Key);
            Assert.Equal("Your profile", unread.First().Title);
            Assert.Contains(vm.NotificationHistories, g => g.Key == false && g.Any(n => n.Title == "Earlier case"));
            // While an unread notification exists, the shell's notification icon is the red one.
            Assert.EndsWith("icon-red.png", ((UriImageSource)((INotificationHistory)_app.Shell).NotificationIcon).Uri.AbsolutePath);

            // Selecting the item in notifList works like a tap. For "Your profile" it opens the
            // profile page.
            _app.Do(() => ((Page)_app.Page).FindByName<ListView>("notifList").SelectedItem = unread.First());
            Assert.IsType<Profile.Views.MyProfile>(_app.Page);
            // Marking the notification read reaches the server asynchronously, so the test polls
            // the server's flag under the lock.
            Assert.True(_app.WaitFor(() => { lock (st) return !pushed.UnRead; }));

            // A notification of a type the white label has no icon for: the list kept from the last reading is given.
            lock (st) st.Notify(st.UserByEmail(Email), 9, "Odd", "No icon for this type.");
            // .Result blocks this test thread, not the UI thread.
            Assert.Contains(((INotificationHistory)_app.Shell).GetNotificationHistory().Result, n => n.Title == "Your profile");
        }

        [Fact]
        public void FavoriteDealerIsFoundBySearchAndStoredOnTheServer()
        {
            LogIn();
            _app.OpenMenuEntry("favoriteDealer");
            var vm = _app.ViewModel<FavoriteDealer.ViewModels.MainPageViewModel>();
            // The dealers arrive asynchronously and are listed in this order.
            Assert.True(_app.WaitFor(() => vm.ResultDealers?.Count == 3));
            Assert.Equal(new[] { "Auto Meir", "Garage Centrum", "Garage de la Meuse" }, vm.ResultDealers.Select(d => d.DealerName));

            var page = (Page)_app.Page;
            // The page's MapGrid holds exactly one TKCustomMap. Its pins are filled after the
            // dealers, so the test waits for all three.
            var map = page.FindByName<Grid>("MapGrid").Children.OfType<TK.CustomMap.TKCustomMap>().Single();
            Assert.True(_app.WaitFor(() => map.CustomPins?.Count() == 3));
            _app.Do(() => vm.OpenSearchControlCommand.Execute(null));
            // Typing "antw" into SearchEntry narrows the results to the single Antwerp dealer.
            _app.Do(() => page.FindByName<Entry>("SearchEntry").Text = "antw");
            var found = Assert.Single(vm.ResultDealers);
            // Selecting the dealer in DealersList sets the address shown for it.
            _app.Do(() => page.FindByName<ListView>("DealersList").SelectedItem = found);
            Assert.Equal("2000 Antwerpen", vm.SelectedAddressDealer);
            _app.Do(() => vm.FavoriteDealerClickButtonCommand.Execute(null));
            // The click opens a popup to confirm, and SetFavoriteDealer with the selected dealer
            // closes it and stores the choice.
            Assert.True(vm.ShowModifyDealerPopup);
            _app.Do(() => vm.SetFavoriteDealer.Execute(vm.SelectedDealer));

            Assert.False(vm.ShowModifyDealerPopup);
            var st = _app.Server.State;
            lock (st)
                Assert.Equal(102, st.FavoriteDealers[st.UserByEmail(Email).Id]);
            Assert.Equal(102, vm.Dealers.Single(d => d.isFavoriteDealer).DealerId);
            // The favourite again: nothing to confirm.
            _app.Do(() => { vm.SelectedDealer = vm.Dealers.Single(d => d.isFavoriteDealer); vm.FavoriteDealerClickButtonCommand.Execute(null); });
            Assert.False(vm.ShowModifyDealerPopup);
        }

        [Fact]
        public void ServicesOpenTheChosenServicePageInTheAppLanguage()
        {
            LogIn();
            _app.OpenMenuEntry("TouringServicesMin");
            var vm = _app.ViewModel<Services.ViewModels.MainPageViewModel>();
            Assert.Equal(2, vm.Collection.Count);

            // ButtonsCommand takes the service id as a string. "2" is the travel insurance page,
            // whose URL carries lang=en because English was chosen in ToLogin.
            _app.Do(() => vm.ButtonsCommand.Execute("2"));
            var web = _app.ViewModel<Services.ViewModels.WebViewPageViewModel>();
            Assert.Equal("Travel insurance", web.Title);
            Assert.EndsWith("services.html?lang=en", web.WebViewUrl);
            _app.Do(() => web.BackCommand.Execute(null));
            Assert.IsType<Services.Views.MainPage>(_app.Page);
        }

        [Fact]
        public void MyAppsFromLoginListsTheCompanionAppsAndOpensTheStoreOfOneNotInstalled()
        {
            // No sign-in here: My apps is reached from the Login page.
            var login = ToLogin();
            _app.Do(() => login.DisplayDorveNosCommand.Execute(null));
            var vm = _app.ViewModel<MyApps.ViewModels.MainPageViewModel>();
            Assert.Equal(new[] { "Roadside Assist", "Travel Guide", "Bellelio traffic" }, vm.ListApps.Select(a => a.label));
            Assert.Equal("Installed 0/3 Open", vm.NbAppInstalledToString);

            _app.Do(() => vm.GoTo.Execute("Travel Guide"));
            // Asked.All records what the app asked the phone to do. Its last entry is the store
            // request for the tapped app.
            Assert.Equal("open store touringTravel", Asked.All.Last());
            // Cancel goes back to the page that opened My apps.
            _app.Do(() => vm.Cancel.Execute(null));
            Assert.IsType<Login>(_app.Page);
        }

        [Fact]
        public void FlyZenShowsTheWhiteLabelsPageAndBackGoesHome()
        {
            LogIn();
            _app.OpenMenuEntry("FlyZen");
            var page = Assert.IsType<FlyZen.Views.MainPage>(_app.Page);
            // The FlyZen page URL also follows the app language.
            Assert.EndsWith("flyzen.html?lang=en", ((UrlWebViewSource)page.FindByName<WebView>("browser").Source).Url);

            // PressBack is the hardware back button. It does not go through Do, so the test
            // settles by hand.
            DeviceSetup.PressBack();
            _app.Settle();
            Assert.IsType<Map.Views.BellelioWeb>(_app.Page);
        }

        [Fact]
        public void FeedbackFormIsPrefilledWithTheTestersProfileAndCase()
        {
            LogIn();
            // The case id must be set before the feedback page opens, because the page puts it
            // into the URL as DossierId.
            _app.Do(() => _app.Shell.SetApplicationProperty("cidDos", "2024BE000015"));
            _app.OpenMenuEntry("userFeedback");
            var page = Assert.IsType<UserFeedback.Views.MainPage>(_app.Page);
            // The query is filled from the tester's profile. The stored phone number 0470151515
            // appears as +32470151515.
            Assert.Equal("https://api-server.example/WhiteLabel/files/terms.html?FirstName=Mod&LastName=Tester&Email=" + Email + "&Gsm=+32470151515&DossierId=2024BE000015",
                ((UrlWebViewSource)page.FindByName<WebView>("browser").Source).Url);
        }

        [Fact]
        public void SupportRequestIsKeptByTheServerAndAnEmptyOneIsRefused()
        {
            LogIn();
            _app.OpenMenuEntry("supportRequest");
            var vm = _app.ViewModel<Support.ViewModels.MainPageViewModel>();
            // An empty message is refused with a message, and nothing is sent.
            _app.Do(() => vm.SendCommand.Execute(null));
            Assert.Contains("Please write a message.", _app.Messages);

            _app.Do(() => { vm.Message = "The map stays grey."; vm.SendCommand.Execute(null); });
            Assert.Contains("Your message was sent. Thank you.", _app.Messages);
            // After a successful send, the message field is emptied.
            Assert.Equal("", vm.Message);
            var st = _app.Server.State;
            lock (st)
                Assert.Contains(st.SupportRequests, r => (string)r["From"] == Email && (string)r["Message"] == "The map stays grey.");
        }

        [Fact]
        public void ReportFromAPushIsFetchedByItsIdAndBackGoesHome()
        {
            LogIn();
            // A "Report" push with id "2" makes the app fetch report 2 from the server and open
            // its details page.
            _app.Do(() => ((App)Application.Current).LoadOneReportFromNotif(new PushNotificationParameters { customParamType = "Report", customParamId = "2" }));
            var vm = _app.ViewModel<Hozint.ViewModels.ReportDetailsViewModel>();
            Assert.Equal("Floods near Milan", vm.Report.title);
            _app.Do(() => vm.BackCommand.Execute(null));
            Assert.IsType<Map.Views.BellelioWeb>(_app.Page);

            // The other platform's handler: the same page; an unknown report goes home.
            _app.Do(() => ((App)Application.Current).LoadNotifForUWP(new PushNotificationParameters { customParamType = "Report", customParamId = "1" }));
            Assert.Equal("Rail strike in France", _app.ViewModel<Hozint.ViewModels.ReportDetailsViewModel>().Report.title);
            // An id the server has no report for leaves the user on the home page.
            _app.Do(() => ((App)Application.Current).LoadNotifForUWP(new PushNotificationParameters { customParamType = "Report", customParamId = "999" }));
            Assert.IsType<Map.Views.BellelioWeb>(_app.Page);
        }

        [Fact]
        public void ReportPushStartsTheTravelEditionOnTheReport()
        {
            // A travel-edition phone that kept an earlier session, then started by a tap on a "Report" push.
            User();
            // Edition 1 is the travel edition. This start gives a fresh data folder, which the
            // session is saved into below.
            _app.Start(1);
            // Signs in through the operations directly rather than the UI, then stores the profile
            // and token in the shell as a kept session.
            var token = Operations.Profile.ProfileOperations.Login(Email, Password, 0).Result;
            var profile = Operations.Profile.ProfileOperations.GetProfile(token).Result;
            _app.Do(() => { _app.Shell.SetUser(profile); _app.Shell.SetUserToken(token, true); });
            // Builds a new App without calling Start, so the data folder and the saved session are
            // kept.
            DeviceSetup.Clear();
            var app = DeviceSetup.RunOnUi(() => new App(1, new PushNotificationParameters { customParamType = "Report", customParamId = "3" })).GetAwaiter().GetResult();
            DeviceSetup.LoadApplication(app);
            _app.Settle();

            // The ?. makes a missing report page fail the assertion instead of throwing.
            Assert.Equal("Road works in Barcelona", _app.ViewModel<Hozint.ViewModels.ReportDetailsViewModel>()?.Report.title);
        }

        [Fact]
        public void WithoutConnectionTheDealersShowTheCachedFavouriteAndNoSupportRequestLeaves()
        {
            LogIn();
            var st = _app.Server.State;
            // Sets the favourite on the server directly to dealer 101.
            lock (st)
                st.FavoriteDealers[User().Id] = 101;
            _app.OpenMenuEntry("favoriteDealer");
            // This first, online visit loads the three dealers, including favourite 101.
            Assert.True(_app.WaitFor(() => _app.ViewModel<FavoriteDealer.ViewModels.MainPageViewModel>().Dealers?.Count == 3));
            _app.Do(() => _app.ViewModel<FavoriteDealer.ViewModels.MainPageViewModel>().BackCommand.Execute(null));

            ((MobileFabric.Communication.Implementations.ConnectivityService)_app.Shell.ConnectivityService).Connected = false;
            _app.OpenMenuEntry("favoriteDealer");
            // Offline, only the favourite dealer kept from the earlier visit is shown.
            Assert.Equal(101, _app.ViewModel<FavoriteDealer.ViewModels.MainPageViewModel>().Dealers.Single(d => d.isFavoriteDealer).DealerId);
            Assert.Contains("No internet connection: only your dealer is shown.", _app.Messages);
            _app.Do(() => _app.ViewModel<FavoriteDealer.ViewModels.MainPageViewModel>().BackCommand.Execute(null));

            _app.OpenMenuEntry("supportRequest");
            var support = _app.ViewModel<Support.ViewModels.MainPageViewModel>();
            _app.Do(() => { support.Message = "Offline question"; support.SendCommand.Execute(null); });
            Assert.Contains("No internet connection. Please try again later.", _app.Messages);
            // The unsent text stays in the field, and the server has no such request.
            Assert.Equal("Offline question", support.Message);
            lock (st)
                Assert.DoesNotContain(st.SupportRequests, r => (string)r["Message"] == "Offline question");
            ((MobileFabric.Communication.Implementations.ConnectivityService)_app.Shell.ConnectivityService).Connected = true;
        }

        [Fact]
        public void AVisitorWhoExploresGetsTheOpenModulesButNotThoseNeedingALoginOrATester()
        {
            var login = ToLogin();
            // GoHomeCommand enters home as a visitor, without signing in.
            _app.Do(() => login.GoHomeCommand.Execute(null));
            Assert.True(_app.WaitFor(() => _app.Shell.PagesManager.MasterDetailPage != null), ScreenReader.Read());
            // The feedback entry is not offered in the visitor's menu.
            Assert.DoesNotContain(_app.Menu.MenuList, m => m.Module?.Title == "userFeedback");

            _app.OpenMenuEntry("favoriteDealer");
            // Choosing favoriteDealer as a visitor leaves the home map page showing, while advice
            // opens.
            Assert.IsType<Map.Views.BellelioWeb>(_app.Page);
            _app.OpenMenuEntry("practicalAdviceMin");
            Assert.IsType<Advices.Views.MainPage>(_app.Page);
        }
    }
}
