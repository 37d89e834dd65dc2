/*
 * End-to-end xunit tests drive the app's connected-car flow against a test server whose State the
 * tests both read and seed directly. Each test registers and logs in a fresh driver through
 * LogInNewDriver, optionally seeding server state in a callback that runs between registration and
 * login. Actions on view models go through _app.Do, and asynchronous results are polled with
 * _app.WaitFor. The helpers make random plates and IMEIs, seed a finished setup (GiveCar), post
 * dongle frames to an operator endpoint, and walk the vehicle, dongle and opt-in pages. Assertions
 * check both the UI (pages, messages, labels) and server records (car accounts, linked cars,
 * opt-ins, tokens, profile fields).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using DorveNo.Backend;
using DorveNo.Common.Classes;
using DorveNo.Common.Helpers;
using DorveNo.ConnnectedCar.UserControls;
using DorveNo.ConnnectedCar.ViewModels;
using DorveNo.ConnnectedCar.Views;
using DorveNo.DataTransferObjects.DTO;
using DorveNo.DataTransferObjects.DTO.Synevel;
using DorveNo.Onboarding.ViewModels;
using DorveNo.Operations.Profile;
using DorveNo.Phone;
using MobileFabric.Infrastructure.Classes;
using Xunit;

namespace DorveNo.Tests
{
    // The connected car, from the login through the menu entry. Each driver is a new account with a verified
    // mobile number (the car account is made with it), so that the shared seeded tester keeps no car between tests.
    [Collection("App")]
    public class ConnectedCarTests
    {
        /// <summary>
        /// Shared through the "App" collection, so these tests run one at a time against the same
        /// app and server.
        /// </summary>
        readonly AppFixture _app;

        public ConnectedCarTests(AppFixture app)
        {
            _app = app;
        }

        /// <summary>
        /// Read fresh on every use; these tests change it only inside lock (St).
        /// </summary>
        State St => _app.Server.State;

        [Fact]
        public void SettingUpTheCarCreatesTheAccountLinksTheDongleAndSavesTheOptIns()
        {
            var email = LogInNewDriver();
            _app.OpenMenuEntry("SYNEVEL");
            // Without a linked dongle, the car entry shows the explainErrorDongle text and leaves
            // the driver on a map page.
            Assert.Contains(Say("explainErrorDongle"), _app.Messages);
            Assert.Equal("DorveNo.Map.Views", _app.Page.GetType().Namespace);

            var plate = NewPlate();
            var link = OpenLinkDongle(plate);
            Assert.Equal(plate, link.LicensePlate);
            _app.Do(() => link.GoToDongleLocationCommand.Execute(null));
            var where = _app.ViewModel<DongleLocationViewModel>();
            Assert.Equal(Say("dongleInstallGeneral"), where.TextLocartionDongle);
            _app.Do(() => where.BackCommand.Execute(null));
            var imei = NewImei();
            // Before anything is accepted there is exactly one opt-in, and saving at that point
            // keeps the opt-in page open; the helper then accepts it and saves again.
            ConfirmAndAcceptOptIns(link, imei, optIns =>
            {
                Assert.Equal("Roadside assistance", optIns.SynevelOptIns.Single().name);
                _app.Do(() => optIns.SaveOptinsCommand.Execute(null));
                Assert.IsType<OptinsList>(_app.Page);
            });

            Assert.True(_app.WaitFor(() => _app.Messages.Contains(Say("successDongle"))));
            Assert.Equal("DorveNo.Map.Views", _app.Page.GetType().Namespace);
            var account = St.CarAccountBy(email);
            var profile = St.UserByEmail(email).Profile;
            // The profile must hold the new car account's uuid and encrypted password, the same
            // values the server stored for that account.
            Assert.Equal(account.Uuid, (string)profile["SynevelUuid"]);
            Assert.Equal(account.PasswordEncrypted, (string)profile["SynevelPassEncrypted"]);
            var car = St.LinkedCars.Single(c => c.UserUuid == account.Uuid);
            Assert.Equal(imei, car.Imei);
            // Two records are expected for this car, while one opt-in was listed and both accept
            // commands were run on it.
            Assert.Equal(2, St.CarOptIns.Count(o => (string)o["carUuid"] == car.Uuid));
            Assert.Contains(_app.Server.Log, l => l.StartsWith("Mail to " + email + ": your connected-car account"));

            // With a dongle linked, the same menu entry now opens the dashboard; a non-tester gets
            // TabBarView.
            _app.OpenMenuEntry("SYNEVEL");
            var dashboard = _app.ViewModel<MainViewModel>();
            Assert.IsType<TabBarView>(dashboard.TabContent);
            // The new dongle has sent nothing yet: no position, no trips.
            Assert.True(_app.WaitFor(() => dashboard.Locations?.Count == 0));
            Assert.False(dashboard.HasLocation);
        }

        [Fact]
        public void TheDashboardShowsTheCarPositionTripsEngineDataAndLogs()
        {
            var imei = NewImei();
            // GiveCar runs before login, so the app finds the car account on its first load and
            // stores the dongle's IMEI as an application property.
            LogInNewDriver(true, email => GiveCar(email, imei));
            Assert.Equal(imei, _app.Shell.GetApplicationProperty("DongleImei"));
            // What the dongle sent: a trip Brussels - Leuven 5 h ago (a sharp turn and a sudden acceleration at 130 km/h),
            // then Leuven - Antwerp ending 20 min ago (a sudden braking), and the engine data at the end.
            long t0 = DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 5 * 3600, t1 = DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 40 * 60;
            SendFrames(imei, new { type = "tripdata.IgnitionOn", time = t0, lat = 50.8467, lng = 4.3525 },
                new { type = "gpsdata.GpsData", time = t0 + 900, lat = 50.87, lng = 4.62, speed = 130 },
                new { type = "drivingbehavior.SharpTurn", time = t0 + 900, lat = 50.87, lng = 4.62, speed = 130, turn = 0.5 },
                new { type = "drivingbehavior.SuddenAcceleration", time = t0 + 900, lat = 50.87, lng = 4.62, speed = 130, accelerationValue = 0.4 },
                new { type = "tripdata.IgnitionOff", time = t0 + 1800, lat = 50.8796, lng = 4.7009 },
                new { type = "tripdata.IgnitionOn", time = t1, lat = 50.8796, lng = 4.7009 },
                new { type = "drivingbehavior.SuddenDeceleration", time = t1 + 600, lat = 51.05, lng = 4.55, speed = 90, decelerationValue = -0.7 },
                new { type = "tripdata.IgnitionOff", time = t1 + 1200, lat = 51.2194, lng = 4.4025 });
            SendFrames(imei, new { type = "vehicledata.VehicleDataFlow", time = t1 + 1200, rpm = 800, fuelLevelInput = 55, batteryVoltage = 12.4, engineCoolantTemperature = 88 });
            _app.OpenMenuEntry("SYNEVEL");
            var vm = _app.ViewModel<MainViewModel>();
            // The driver was registered with IsTester = true, which gives the tester tab bar.
            Assert.IsType<TesterTabBarView>(vm.TabContent);
            Assert.True(_app.WaitFor(() => vm.Locations?.Count == 2));
            // The shared position is the last IgnitionOff frame, at Antwerp's latitude.
            Assert.Equal(51.2194, vm.SynevelCarDataShared.location.latitude);
            object shown = null;
            // LoadLocation passes the trip list as the sender, so the handler captures it for the
            // next two checks.
            vm.LoadLocation += (sender, e) => shown = sender;
            _app.Do(() => vm.LastHourLocationCommand.Execute(null));
            // Only the second trip falls within the last hour (it started 40 min ago); the first,
            // which ended 4.5 h ago, falls within the last day only.
            Assert.Single((List<TripSummaryData>)shown);
            _app.Do(() => vm.LastDayLocationCommand.Execute(null));
            Assert.Equal(2, ((List<TripSummaryData>)shown).Count);

            _app.Do(() => vm.OpenTripsCommand.Execute(null));
            Assert.True(_app.WaitFor(() => vm.MyTrips?.Count == 2));
            // MyTrips lists newest first, so index 1 is the Brussels–Leuven trip; its top speed
            // comes from the 130 km/h GPS frame.
            var older = vm.MyTrips[1];
            Assert.Equal(("Distance : 24 km", "Top speed : 130 km/h"), (older.drivingDistanceLabel, older.maxSpeedLabel));
            _app.Do(() => vm.OpenDetailTripCommand.Execute(older));
            var trip = _app.ViewModel<TripDetailViewModel>().TripData;
            Assert.True(_app.WaitFor(() => trip.NumberOfRapidSharpTurnLabel == "Sharp turns : 1"));
            Assert.Equal(("Sudden accelerations : 1", "Sudden braking : 0"), (trip.NumberOfRapidAccelerationLabel, trip.NumberOfRapidDecelerationLabel));
            // Pressing back must return to the same dashboard instance, with the trips tab still
            // selected.
            DeviceSetup.PressBack();
            _app.Settle();
            Assert.Same(vm, _app.ViewModel<MainViewModel>());
            Assert.True(vm.IsTrips);

            _app.Do(() => vm.OpenEngineCommand.Execute(null));
            Assert.True(_app.WaitFor(() => vm.EngineProperties?.Any(p => p.Property == "Engine speed") == true));
            var engine = vm.EngineProperties.ToDictionary(p => p.Property, p => p.Value);
            // Engine values are shown with their units appended to the numbers the frame sent.
            Assert.Equal(("55 %", "12.4 V", "88°C"), (engine["Fuel level"], engine["Battery"], engine["Coolant temperature"]));

            _app.Do(() => vm.OpenLogsCommand.Execute(null));
            Assert.IsType<LogsView>(vm.MainContent);
            _app.Do(() => vm.OpenLogTypeCommand.Execute(vm.LogTypes.First(t => t.Text == "Sudden Deceleration")));
            var logs = _app.ViewModel<LogsViewModel>();
            Assert.True(_app.WaitFor(() => logs.EventsCollection.Count == 1));
            // Each log entry shows the frame as indented JSON, with a space after each colon.
            Assert.Contains("\"decelerationValue\": -0.7", logs.EventsCollection[0].Text);
            // A refresh replaces the list rather than appending, so the one event is still the
            // only one.
            _app.Do(() => logs.RefreshLogsCommand.Execute(null));
            Assert.Single(logs.EventsCollection);
        }

        [Fact]
        public void LoggingInToTheCarAccountChecksTheFieldsAndKeepsThePasswordEncrypted()
        {
            string email = null, password = null, imei = NewImei(), newImei = NewImei();
            // The white label's synevel settings are shared by every test, so showTechnicalInfo is
            // switched off only for this login and restored in finally.
            var settings = St.WhiteLabels[0].Settings["synevel"];
            settings["showTechnicalInfo"] = false;
            try
            {
                email = LogInNewDriver(false, e => password = GiveCar(e, imei));
            }
            finally
            {
                settings["showTechnicalInfo"] = true;
            }
            // The dongle was changed since: the platform refuses the IMEI the phone holds, and the dashboard sends the
            // driver to the car account's login.
            lock (St) { var car = St.LinkedCars.Single(c => c.Imei == imei); St.LinkDongle(car, car.UserUuid, newImei, false); }
            _app.OpenMenuEntry("SYNEVEL");
            Assert.True(_app.WaitFor(() => _app.Page is SYNEVELLoginPage), "page: " + _app.Page);
            var login = _app.ViewModel<SYNEVELLoginViewModel>();
            Assert.Equal(email, login.Email);
            // The dashboard page is taken off the stack, not just covered by the login page.
            Assert.True(_app.WaitFor(() => !_app.Shell.PagesManager.Pages.OfType<MainPage>().Any()));
            // Four failing cases, each paired with the dialog text it must produce: empty e-mail,
            // malformed e-mail, empty password, and a wrong password that the server refuses.
            foreach (var (mail, pass, message) in new[] { ("", "x", Translate("EmptyEmail")), ("driver.example.com", "x", Translate("InvalidEmail")),
                (email, "", Translate("EmptyPassword")), (email, "Wrong1!", Say("ErrorRetrievingData")) })
            {
                _app.Do(() => { login.Email = mail; login.Password = pass; login.ValidateCommand.Execute(null); });
                // On failure, the assertion message shows the dialog that actually appeared.
                Assert.True(_app.WaitFor(() => _app.Shell.Dialogs.Last().Message == message), _app.Shell.Dialogs.Last().Message);
            }
            Assert.IsType<SYNEVELLoginPage>(_app.Page);

            _app.Do(() => { login.Password = password; login.ValidateCommand.Execute(null); });
            Assert.IsType<MainPage>(_app.Page);
            // A successful login replaces the stored IMEI with the one now linked on the server.
            Assert.Equal(newImei, _app.Shell.GetApplicationProperty("DongleImei"));
            var encrypted = _app.Shell.LoadPersistentProperty<string>("SyneVelPassword");
            Assert.NotEqual(password, encrypted);
            // The stored password is AES-encrypted with a separately stored salt; decrypting with
            // that salt gives back the plain password.
            Assert.Equal(password, CryptoHelper.DecryptAes(encrypted, _app.Shell.LoadPersistentProperty<byte[]>("SyneVelSalt")));
            Assert.Equal(password, login.Password);
            // The saved token must exist on the server with the synevel kind.
            Assert.True(St.Tokens.TryGetValue(_app.Shell.LoadPersistentProperty<string>("SynevelToken"), out var token) && token.Kind == "synevel");

            // Refused again on a log page: the login opened there stays, in the place of the logs and of the dashboard.
            lock (St) { var car = St.LinkedCars.Single(c => c.Imei == newImei); St.LinkDongle(car, car.UserUuid, NewImei(), false); }
            var dashboard = _app.ViewModel<MainViewModel>();
            // RunOnUi returns a task, which is waited on here so the command has run before the
            // polling starts.
            DeviceSetup.RunOnUi(() => dashboard.OpenLogTypeCommand.Execute(dashboard.LogTypes.First())).GetAwaiter().GetResult();
            Assert.True(_app.WaitFor(() => _app.Page is SYNEVELLoginPage));
            var shown = _app.Page;
            // Both the logs page and the dashboard leave the stack, while the login page stays.
            Assert.True(_app.WaitFor(() => !_app.Shell.PagesManager.Pages.Any(p => p is MainPage || p is LogsPage)));
            _app.Settle();
            // After the UI settles, no later navigation has replaced that login page.
            Assert.Same(shown, _app.Page);
        }

        [Fact]
        public void ADriverWhoseProfileHoldsACarAccountLogsIntoItToLinkTheDongle()
        {
            CarAccount account = null;
            var email = LogInNewDriver(false, e =>
            {
                lock (St)
                {
                    // The car account exists before login, and the profile holds its uuid and
                    // encrypted password, so setup should reuse it.
                    account = St.CreateCarAccount(new JsonObject { ["email"] = e }).Account;
                    St.UserByEmail(e).Profile["SynevelUuid"] = account.Uuid;
                    St.UserByEmail(e).Profile["SynevelPassEncrypted"] = account.PasswordEncrypted;
                }
            });
            var imei = NewImei();
            ConfirmAndAcceptOptIns(OpenLinkDongle(NewPlate()), imei);

            Assert.True(_app.WaitFor(() => _app.Messages.Contains(Say("successDongle"))));
            Assert.Equal(account.Uuid, St.LinkedCars.Single(c => c.Imei == imei).UserUuid);
            // Exactly one car account for this e-mail: linking the dongle made no second one.
            Assert.Single(St.CarAccounts, a => a.Email == email);
        }

        [Fact]
        public void SetupStopsWithAMessageWhenTheAccountExistsElsewhereOrTheDongleIsRefused()
        {
            // The e-mail has a car account already, whose password the profile does not hold.
            LogInNewDriver(false, e => { lock (St) St.CreateCarAccount(new JsonObject { ["email"] = e }); });
            var plate = NewPlate();
            var link = OpenLinkDongle(plate);
            // Confirming before an IMEI is entered leaves the dongle page open.
            _app.Do(() => link.ConfirmImeiCommand.Execute(null));
            Assert.IsType<LinkDongleSynevel>(_app.Page);
            ConfirmAndAcceptOptIns(link, NewImei());
            Assert.True(_app.WaitFor(() => _app.Messages.Contains(Say("errorAccountAlreadyExist"))));
            // The vehicle was saved with the dashes removed from its plate, but no IMEI was linked
            // to it.
            Assert.Null(St.LinkedCars.Single(c => c.Plate == plate.Replace("-", "")).Imei);

            // A number that is no IMEI: the account is made, the platform refuses the dongle.
            var email = LogInNewDriver();
            plate = NewPlate();
            link = OpenLinkDongle(plate);
            // "12345" fails the IMEI check, so account creation succeeds and only the link is
            // refused.
            ConfirmAndAcceptOptIns(link, "12345");
            Assert.True(_app.WaitFor(() => _app.Messages.Contains(Say("errorDongle"))));
            Assert.NotNull(St.CarAccountBy(email));
            Assert.Null(St.LinkedCars.Single(c => c.Plate == plate.Replace("-", "")).Imei);
            Assert.IsType<LinkDongleSynevel>(_app.Page);
        }

        // ---- helpers ----

        string Say(string key) => (string)St.WhiteLabels[0].Settings["synevel"][key]["en"];

        static string Translate(string key) => TranslatorManager.GetTranslation(key);

        /// <summary>
        /// Format "1-XYZ-nnn": three random capital letters, then a number from 100 to 999, since
        /// the upper bound is exclusive.
        /// </summary>
        static string NewPlate() => "1-" + new string(Enumerable.Range(0, 3).Select(_ => (char)('A' + RandomNumberGenerator.GetInt32(26))).ToArray()) + "-" + RandomNumberGenerator.GetInt32(100, 1000);

        static string NewImei()
        {
            // "35", nine random digits and "123" make 14 digits; the loop then tries each final
            // digit from 0 to 9 until State.IsImei accepts the 15-digit number.
            var digits = "35" + RandomNumberGenerator.GetInt32(100000000, 999999999) + "123";
            for (int d = 0; d < 10; d++)
                if (State.IsImei(digits + d)) return digits + d;
            // Reached only if none of the ten final digits is accepted.
            throw new InvalidOperationException();
        }

        /// <summary>What a finished setup leaves on the servers: the car account, the dongle linked, the profile's link.</summary>
        string GiveCar(string email, string imei)
        {
            // Creates the account, attaches a new plate to the driver, links the IMEI under the
            // account's uuid and writes the profile fields, all in one locked step; it returns the
            // plain password.
            lock (St)
            {
                var (account, password) = St.CreateCarAccount(new JsonObject { ["email"] = email });
                var user = St.UserByEmail(email);
                St.LinkDongle(St.CarByPlate(NewPlate(), user), account.Uuid, imei, false);
                user.Profile["SynevelUuid"] = account.Uuid;
                user.Profile["SynevelPassEncrypted"] = account.PasswordEncrypted;
                return password;
            }
        }

        /// <summary>What the dongle sends, as the operator posts it: POST /__operator/dongles/{imei}/frames.</summary>
        void SendFrames(string imei, params object[] frames)
        {
            // UseProxy = false sends the post straight to ProxyUrl instead of through any system
            // proxy.
            using var http = new HttpClient(new HttpClientHandler { UseProxy = false });
            // The frames are serialized as one JSON array, in the order given, and posted
            // synchronously.
            var r = http.PostAsync(_app.Server.ProxyUrl + "/__operator/dongles/" + imei + "/frames", new StringContent(JsonSerializer.Serialize(frames), Encoding.UTF8, "application/json")).Result;
            // On failure, the response body becomes the assertion message.
            Assert.True(r.IsSuccessStatusCode, r.Content.ReadAsStringAsync().Result);
        }

        /// <summary>Starts the app, registers a new driver (verified mobile number) and logs in as a user does.</summary>
        string LogInNewDriver(bool tester = false, Action<string> beforeLogin = null)
        {
            // Restarts the app before each new driver.
            _app.Start(0);
            // A random 8-character hex part keeps e-mails distinct across tests that share the
            // server.
            var email = "driver-" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.com";
            var phone = "+32470" + RandomNumberGenerator.GetInt32(100000, 999999);
            // Registration succeeds only when its result contains the %#OK#% marker; the phone is
            // marked verified.
            Assert.Contains("%#OK#%", ProfileOperations.Register(new LorreVikProfile { Email = email, Password = "Driver123!", ConfirmPassword = "Driver123!",
                FirstName = "Dirk", LastName = "Peeters", Phones = new List<PhoneNumber> { new PhoneNumber { number = phone, isVerified = 1 } } }).Result);
            St.UserByEmail(email).Profile["IsTester"] = tester;
            // Runs after registration but before login, so seeded server state is in place when
            // the app first loads the profile.
            beforeLogin?.Invoke(email);

            var login = _app.ToLogin();
            _app.Do(() => { login.Email = email; login.Password = "Driver123!"; login.Signin.Execute(null); });
            // Login counts as done once the current page comes from the map views namespace.
            Assert.True(_app.WaitFor(() => _app.Page?.GetType().Namespace == "DorveNo.Map.Views"), "home: " + _app.Page);
            return email;
        }

        /// <summary>The dongle page as the app opens it: a new car saved in My vehicles.</summary>
        LinkDongleSynevelViewModel OpenLinkDongle(string plate)
        {
            _app.OpenMenuEntry("MyVehiclesMin");
            // The vehicle is added through My vehicles, as a user would; saving a plate there
            // leads on to the dongle page.
            _app.Do(() => _app.ViewModel<DorveNo.Vehicles.ViewModels.MyVehiclesViewModel>().AddVehicleCommand.Execute(null));
            var form = _app.ViewModel<DorveNo.Vehicles.ViewModels.AddVehiclePageViewModel>();
            _app.Do(() => { form.LicencePlate = plate; form.SaveCommand.Execute(null); });
            Assert.True(_app.WaitFor(() => _app.Page is LinkDongleSynevel), "link: " + _app.Page);
            return _app.ViewModel<LinkDongleSynevelViewModel>();
        }

        /// <summary>Confirms the IMEI, accepts every opt-in shown and saves them (the setup then goes on by itself).</summary>
        void ConfirmAndAcceptOptIns(LinkDongleSynevelViewModel link, string imei, Action<OptinsListViewModel> first = null)
        {
            // The IMEI is set and confirmed in one UI action; the opt-in page it opens is read
            // next.
            _app.Do(() => { link.IMei = imei; link.ConfirmImeiCommand.Execute(null); });
            var optIns = _app.ViewModel<OptinsListViewModel>();
            // Runs before any opt-in is accepted, so callers can check the page in its initial
            // state.
            first?.Invoke(optIns);
            foreach (var o in optIns.SynevelOptIns)
                _app.Do(() => { optIns.AcceptOptin1Command.Execute(o); optIns.AcceptOptin2Command.Execute(o); });
            _app.Do(() => optIns.SaveOptinsCommand.Execute(null));
        }
    }
}
