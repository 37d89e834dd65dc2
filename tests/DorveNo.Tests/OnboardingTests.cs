/*
 * Drives the app's onboarding end to end against a test server held by the shared fixture:
 * language choice, carousel, e-mail, SMS, two-step, itsme, Apple, Google and Facebook sign-ins,
 * and the registration steps with their consents, SMS codes, names, credentials and promotions.
 * Helpers build server accounts, walk to the Login page, type SMS codes and check the app's
 * dialogs in order. Each test restarts the app through the fixture and then reads or changes the
 * server state under a lock on it. Tests that add a white label, a promotion or a deep link undo
 * it in a finally block or a disposable, so later tests in the collection start clean.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using DorveNo.Common.Classes;
using DorveNo.Common.Helpers;
using DorveNo.Common.Interfaces;
using DorveNo.DataTransferObjects.DTO;
using DorveNo.Onboarding.ViewModels;
using DorveNo.Onboarding.Views;
using DorveNo.Phone;
using Xunit;

namespace DorveNo.Tests
{
    /// <summary>
    /// Tests in the "App" collection share one AppFixture, and xUnit runs them one after another,
    /// so the app, the server and the static ContextHelper state carry over from one test to the
    /// next.
    /// </summary>
    [Collection("App")]
    public class OnboardingTests
    {
        readonly AppFixture _app;

        public OnboardingTests(AppFixture app)
        {
            _app = app;
        }

        /// <summary>A new phone: the language chosen, the carousel swiped to its end, the Login page.</summary>
        LoginViewModel ToLogin(string language = "en")
        {
            // A deep link left over from an earlier test would steer the start, as the itsme test
            // shows by setting one before Start, so it is cleared first.
            ContextHelper.deepLinking = null;
            _app.Start(0);
            var vm = _app.ViewModel<LanguageViewModel>();
            _app.Do(() => vm.ChooseLanguageCommand.Execute(vm.Languages.Single(l => l.CultureInfo == language)));
            // Advances at most five times and stops as soon as the page is no longer the carousel,
            // so a carousel that never leaves cannot loop for ever.
            for (int i = 0; i < 5 && _app.Page is CarouselPage; i++)
                _app.Do(() => _app.ViewModel<CarouselPageViewModel>().NextScreen.Execute(null));
            return _app.ViewModel<LoginViewModel>();
        }

        /// <summary>An account made on the server (an e-mail of its own per test), with a phone when given.</summary>
        string Account(string phone = null, bool twoFactor = false)
        {
            // A Guid in "N" form is 32 hex digits; its first 8 give an address unique to the test,
            // so accounts made on the shared server never collide.
            var email = "u" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.com";
            // The server state is shared with the running server, so every read or write of it in
            // these tests holds this lock.
            lock (_app.Server.State)
            {
                var phones = new JsonArray();
                // A phone is stored already verified (isVerified 1), so the SMS login and
                // open-case tests can find the account by its number without a verification step.
                if (phone != null) phones.Add(new JsonObject { ["number"] = phone, ["isVerified"] = 1 });
                // Every account gets the same names and the password "Secret123", which the login
                // tests then type.
                var u = _app.Server.State.CreateUser(new JsonObject { ["Email"] = email, ["FirstName"] = "Jan", ["LastName"] = "Peeters", ["Phones"] = phones }, "Secret123");
                u.Profile["TwoFactorEnabled"] = twoFactor;
            }
            return email;
        }

        /// <summary>
        /// Fails the test when the key has no string translation, such as a null, and otherwise
        /// returns it typed, so expected messages follow the current language.
        /// </summary>
        string Text(string key) => Assert.IsType<string>(TranslatorManager.GetTranslation(key));

        /// <summary>The messages the app showed are these, in this order (waiting for them to come).</summary>
        void Shows(params string[] messages)
        {
            // The dialogs list only grows, so waiting for at least as many dialogs as expected and
            // then comparing the whole list also fails on any extra or out-of-order message. The
            // result of WaitFor is not checked; the Assert.Equal below reports a shortfall.
            _app.WaitFor(() => _app.Shell.Dialogs.Count >= messages.Length);
            Assert.Equal(messages, _app.Shell.Dialogs.Select(d => d.Message));
        }

        /// <summary>
        /// Splits a four-character code into the four single-digit boxes, for example "0413" into
        /// "0", "4", "1" and "3"; a shorter code throws.
        /// </summary>
        void Enter(BaseAuthViewModel vm, string code) =>
            _app.Do(() => { vm.CodeNum1 = code.Substring(0, 1); vm.CodeNum2 = code.Substring(1, 1); vm.CodeNum3 = code.Substring(2, 1); vm.CodeNum4 = code.Substring(3, 1); });

        [Fact]
        public void FirstRunSetsTheLanguageShowsTheCarouselThenLogin()
        {
            ContextHelper.deepLinking = null;
            _app.Start(0);
            var vm = _app.ViewModel<LanguageViewModel>();
            // Picking Nederlands must set three things at once: the culture, the stored choice and
            // the pre-user record on the server.
            _app.Do(() => vm.ChooseLanguageCommand.Execute(vm.Languages.Single(l => l.Label == "Nederlands")));

            Assert.IsType<CarouselPage>(_app.Page);
            Assert.Equal("nl-BE", TranslatorManager.GetCurrentCultureInfo().Name);
            Assert.Equal("nl", _app.Shell.LoadPersistentProperty<string>("ChoosenLanguage"));
            var guid = _app.Shell.LoadPersistentProperty<string>("PreUserGuidKey");
            // The pre-user record is sent in the background under the GUID the app stored, so the
            // test waits for it on the server rather than checking at once.
            Assert.True(_app.WaitFor(() => { lock (_app.Server.State) return _app.Server.State.Registering.ContainsKey(guid); }));
            // Nederlands is expected to reach the server as LanguageId 1.
            Assert.Equal(1, (int)_app.Server.State.Registering[guid]["LanguageId"]);
            var pages = _app.ViewModel<CarouselPageViewModel>().CarouselList.Count;
            // Pressing next once per carousel entry must land on Login, which checks that the last
            // entry leads there.
            for (int i = 0; i < pages; i++)
                _app.Do(() => _app.ViewModel<CarouselPageViewModel>().NextScreen.Execute(null));
            Assert.IsType<Login>(_app.Page);
        }

        [Fact]
        public void TheEllatoCarouselGivesEachPageItsOwnText()
        {
            // An Ellato white label is added with a deep copy of the first white label's settings,
            // so changes to it cannot touch the shared entry.
            var ellato = new DorveNo.Backend.WhiteLabel { Id = (int)DorveNo.Common.Enums.WhiteLabelIdentifiers.Ellato, Modified = DateTime.UtcNow };
            lock (_app.Server.State)
            {
                ellato.Settings = _app.Server.State.WhiteLabels[0].Settings.DeepClone();
                _app.Server.State.WhiteLabels.Add(ellato);
            }
            try
            {
                ContextHelper.deepLinking = null;
                // Starts the app as the Ellato white label, which reads the label added above.
                _app.Start(0, DorveNo.Common.Enums.WhiteLabelIdentifiers.Ellato);
                var vm = _app.ViewModel<LanguageViewModel>();
                _app.Do(() => vm.ChooseLanguageCommand.Execute(vm.Languages.Single(l => l.CultureInfo == "en")));
                var carousel = _app.ViewModel<CarouselPageViewModel>();
                // The carousel texts load after the language choice, so the count is awaited
                // before the texts are compared.
                Assert.True(_app.WaitFor(() => carousel.CarouselList.Count == 3));
                Assert.Equal(new[] { "Ask for assistance in a few taps.", "See when help arrives.", "Keep your vehicles at hand." },
                    carousel.CarouselList.Select(p => p.RawText.Trim()));
            }
            finally
            {
                // Removing the white label again keeps it out of the tests that follow, even when
                // an assertion above fails.
                lock (_app.Server.State) _app.Server.State.WhiteLabels.Remove(ellato);
            }
        }

        [Fact]
        public void EmailLoginChecksItsFieldsAndTellsAWrongPassword()
        {
            var login = ToLogin();
            // Each press fixes one more field, so the four presses should give the four messages
            // checked below, one for each step.
            _app.Do(() => login.Signin.Execute(null));
            _app.Do(() => { login.Email = "not-an-address"; login.Signin.Execute(null); });
            // Spaces around the address do not give InvalidEmail; this press is expected to stop
            // at the missing password.
            _app.Do(() => { login.Email = " tester@example.com "; login.Signin.Execute(null); });
            _app.Do(() => { login.Password = "wrong"; login.Signin.Execute(null); });

            Shows(Text("EmptyEmail"), Text("InvalidEmail"), Text("EmptyPassword"), Text("WrongUserPassMesage"));
            Assert.IsType<Login>(_app.Page);
        }

        [Fact]
        public void OpeningTheLoginPanelFillsStoredCredentialsAfterTheFingerprint()
        {
            var login = ToLogin();
            // Stored credentials are written before the panel opens, because opening it is what
            // reads them back after the fingerprint check.
            Xamarin.Essentials.SecureStorage.SetAsync("login_touring_xe", "tester@example.com").Wait();
            Xamarin.Essentials.SecureStorage.SetAsync("password_touring_xe", "Tester123!").Wait();
            _app.Do(() => login.SwitchLoginCommand.Execute(null));

            // The message shows the e-mail and its visibility, which helps tell why the password
            // did not appear.
            Assert.True(_app.WaitFor(() => login.Password == "Tester123!"), login.Email + "/" + login.IsEmailVisible);
            Assert.Equal("tester@example.com", login.Email);
        }

        [Fact]
        public void ForgottenPasswordMailsTheAccountTypedInThePopup()
        {
            var login = ToLogin();
            var email = Account();
            _app.Do(() => login.ShowForgotPasswordPopup.Execute(null));
            // An unknown address shows InexistingEmail and leaves the forgotten-password popup
            // open for another try.
            _app.Do(() => { login.Email = "nobody@example.com"; login.SendInstructions.Execute(null); });
            Shows(Text("InexistingEmail"));
            Assert.True(login.IsPasswordForgotten);
            _app.Do(() => { login.Email = email; login.SendInstructions.Execute(null); });

            // Dialogs build up over the test, so the first message is listed again before
            // EmailSent.
            Shows(Text("InexistingEmail"), Text("EmailSent"));
            Assert.True(_app.WaitFor(() => !login.IsPasswordForgotten));
            // The server logs each mail it would send; the line for this account confirms the
            // reset mail went to it.
            Assert.Contains(_app.Server.Log, l => l.StartsWith("Mail to " + email + ": password reset"));
        }

        [Fact]
        public void AccountWithTwoStepsAsksForTheSmsCodeThenLandsHome()
        {
            var email = Account("+32470111222", twoFactor: true);
            var login = ToLogin();
            _app.Do(() => { login.Email = email; login.Password = "Secret123"; login.Signin.Execute(null); });
            Assert.True(_app.WaitFor(() => _app.Page is VerifyCodeGeneric));
            var verify = _app.ViewModel<VerifyCodeGenericViewModel>();
            var code = _app.Server.LastSmsCode("+32470111222");
            // Adds one and wraps within four digits to get a code that is surely wrong, for
            // example "9999" becomes "0000" and "0412" becomes "0413".
            Enter(verify, ((int.Parse(code) + 1) % 10000).ToString("0000"));
            _app.Do(() => verify.NextStepCommand.Execute(null));
            // A wrong code keeps the app on the verification page.
            Assert.IsType<VerifyCodeGeneric>(_app.Page);
            Enter(verify, code);
            _app.Do(() => verify.NextStepCommand.Execute(null));

            // The screen reader output is the assertion message, so a failure shows what the app
            // had on screen.
            Assert.True(_app.WaitFor(() => _app.Shell.PagesManager.MasterDetailPage != null), ScreenReader.Read());
            Assert.Equal(email, _app.Shell.GetUser<LorreVikProfile>().Email);
        }

        [Fact]
        public void LoginGoesToTheOpenCaseOrAsksForAPhone()
        {
            var withCase = Account("+32470333444");
            // An open case with origin APP is made for the account's phone number, so login should
            // go to the case screen and not home.
            lock (_app.Server.State)
                _app.Server.State.OpenCase(new JsonObject { ["phoneNumber"] = new JsonObject { ["number"] = "+32470333444" }, ["origin"] = "APP" }, "sc-1");
            var login = ToLogin();
            _app.Do(() => { login.Email = withCase; login.Password = "Secret123"; login.Signin.Execute(null); });
            // The page is checked by type name only, since no other check here refers to that
            // type.
            Assert.True(_app.WaitFor(() => _app.Page?.GetType().Name == "MainTabbedPage"), ScreenReader.Read());

            login = ToLogin();
            var noPhone = Account();
            _app.Do(() => { login.Email = noPhone; login.Password = "Secret123"; login.Signin.Execute(null); });
            Assert.True(_app.WaitFor(() => _app.Page is SubscribePhoneNumber), ScreenReader.Read());
            // FromLogin marks that the phone page was reached from a login and not from
            // registration.
            Assert.True(_app.ViewModel<SubscribePhoneNumberViewModel>().FromLogin);

            // The number verified there is kept on the account: the next login goes home.
            VerifyNumber("0470 33 35 55");
            Assert.True(_app.WaitFor(() => _app.Shell.PagesManager.MasterDetailPage != null), ScreenReader.Read());
            login = ToLogin();
            // Logging in again with the same account now goes home, which shows the number was
            // saved on the account.
            _app.Do(() => { login.Email = noPhone; login.Password = "Secret123"; login.Signin.Execute(null); });
            Assert.True(_app.WaitFor(() => _app.Shell.PagesManager.MasterDetailPage != null), ScreenReader.Read());
        }

        [Fact]
        public void SmsLoginSendsACodeToTheNumberAndSignsIn()
        {
            var email = Account("+32470222333");
            var login = ToLogin();
            _app.Do(() => login.LoginWithSmsCommand.Execute(null));
            var number = _app.ViewModel<SubscribePhoneNumberViewModel>();
            // The number is typed in local form; the server is expected to have sent the SMS to
            // its international form, +32470222333.
            _app.Do(() => { number.PhoneNumber = "0470 22 23 33"; number.NextStepCommand.Execute(null); });
            Assert.True(_app.WaitFor(() => _app.Page is VerifyCodeGeneric), ScreenReader.Read());
            var verify = _app.ViewModel<VerifyCodeGenericViewModel>();
            var code = _app.Server.LastSmsCode("+32470222333");
            Enter(verify, ((int.Parse(code) + 1) % 10000).ToString("0000"));
            _app.Do(() => verify.NextStepCommand.Execute(null));
            // The wrong code's message is matched as literal English text and not through a
            // translation key.
            Shows("The code is not right or has expired.");
            // After a wrong code the digit boxes are cleared, so the right code is typed into
            // empty boxes.
            Assert.Empty(verify.CodeNum1);
            Enter(verify, code);
            _app.Do(() => verify.NextStepCommand.Execute(null));

            Assert.True(_app.WaitFor(() => _app.Shell.PagesManager.MasterDetailPage != null), ScreenReader.Read());
            Assert.Equal(email, _app.Shell.GetUser<LorreVikProfile>().Email);
        }

        [Fact]
        public void SmsLoginOfANumberWithoutAccountSaysSo()
        {
            var login = ToLogin();
            _app.Do(() => login.LoginWithSmsCommand.Execute(null));
            var number = _app.ViewModel<SubscribePhoneNumberViewModel>();
            // The first number is well formed but belongs to no account; the second is too short
            // to be a mobile number, giving the two messages in that order.
            _app.Do(() => { number.PhoneNumber = "0470 00 00 01"; number.NextStepCommand.Execute(null); });
            _app.Do(() => { number.PhoneNumber = "12"; number.NextStepCommand.Execute(null); });

            Shows("No account uses this number.", "This is not a valid mobile number.");
            Assert.IsType<SubscribePhoneNumber>(_app.Page);
        }

        /// <summary>From Login: the consent boxes ticked, the number entered, the SMS code it gets typed in.</summary>
        CheckPhoneNumberPageViewModel RegisterNumber(LoginViewModel login, string number)
        {
            _app.Do(() => login.Register.Execute(null));
            var gdpr = _app.ViewModel<GDPRViewModel>();
            // Both consent cells must be ticked for the step to go on; the consent test below
            // shows one alone holds it back.
            _app.Do(() => { gdpr.SelectAcceptedCommand.Execute(gdpr.GdprTermsCell1); gdpr.SelectAcceptedCommand.Execute(gdpr.GdprTermsCell2); gdpr.NextStepCommand.Execute(null); });
            return VerifyNumber(number);
        }

        /// <summary>On SubscribePhoneNumber: the number entered, the SMS code it gets typed in and sent.</summary>
        CheckPhoneNumberPageViewModel VerifyNumber(string number)
        {
            var subscribe = _app.ViewModel<SubscribePhoneNumberViewModel>();
            _app.Do(() => { subscribe.PhoneNumber = number; subscribe.NextStepCommand.Execute(null); });
            // The SMS is sent in the background, so the test waits for the code page before
            // reading the code the server sent.
            Assert.True(_app.WaitFor(() => _app.Page is CheckPhoneNumberPage), ScreenReader.Read());
            var check = _app.ViewModel<CheckPhoneNumberPageViewModel>();
            Enter(check, _app.Server.LastSmsCode(number));
            _app.Do(() => check.NextStepCommand.Execute(null));
            return check;
        }

        [Fact]
        public void KnownCustomerRegistersConfirmsTheNameAndSavesTheOptIns()
        {
            var login = ToLogin();
            var guid = _app.Shell.LoadPersistentProperty<string>("PreUserGuidKey");
            var email = "marie." + Guid.NewGuid().ToString("N").Substring(0, 6) + "@example.com";
            // This number belongs to a customer the server already knows, so its lookup should
            // offer the names Marie Dubois in a popup.
            var check = RegisterNumber(login, "0470 99 88 77");

            Assert.True(_app.WaitFor(() => check.PopupEnabled), ScreenReader.Read());
            Assert.Equal(("Marie", "Dubois"), (check.FirstName, check.LastName));
            _app.Do(() => check.ValidateCustomerInfoCommand.Execute(null));
            var credentials = _app.ViewModel<RegisterCredentialsViewModel>();
            Assert.Equal("Hello Marie", credentials.HelloMessage);
            _app.Do(() => { credentials.Email = email; credentials.Password = credentials.PasswordConfirmation = "Secret123"; credentials.Register.Execute(null); });
            Assert.True(_app.WaitFor(() => _app.Page is GDPROptins), ScreenReader.Read());
            var optins = _app.ViewModel<GDPROptinsViewModel>();
            // Opens the help for the first opt-in and goes back, so the steps below start again
            // from the opt-ins page.
            _app.Do(() => optins.HelpButtonGdprOptinCommand.Execute(optins.GdprOptions[0]));
            DeviceSetup.PressBack();
            // A mandatory choice left open stops the step with its message.
            var news = optins.GdprOptions[0].GDPROption;
            // The first option is made mandatory here in the test, with its own error text, to
            // check that a mandatory choice left open blocks the step.
            news.isMandatory = true;
            news.errorMessage = new MultiLangualText { en = "Please choose the news." };
            _app.Do(() => optins.NextStepCommand.Execute(null));
            Assert.Equal("Please choose the news.", _app.Shell.Dialogs.Last().Message);
            Assert.IsType<GDPROptins>(_app.Page);
            // Accepting the news option with the SMS channel lets the step pass and go on to
            // adding a vehicle.
            _app.Do(() => { optins.SelectAcceptedCommand.Execute(optins.GdprOptions[0]); optins.SelectedChannel = "SMS"; optins.NextStepCommand.Execute(null); });

            Assert.True(_app.WaitFor(() => _app.Page?.GetType().Name == "AddVehiclePage"), ScreenReader.Read());
            lock (_app.Server.State)
            {
                var user = _app.Server.State.UserByEmail(email);
                Assert.Equal("Marie", (string)user.Profile["FirstName"]);
                Assert.Equal(("+32470998877", 1), ((string)user.Profile["Phones"][0]["number"], (int)user.Profile["Phones"][0]["isVerified"]));
                // The saved options are sorted before comparing, each written as code, accepted
                // flag and channel, so their order on the server does not matter; only the news
                // option carries a channel.
                Assert.Equal(new[] { "NEWS:true:SMS", "PRIVACY:true:", "TERMS:true:" },
                    user.Profile["GDPROptions"].AsArray().Select(o => o["Code"] + ":" + o["IsAccepted"] + ":" + o["PreferedChannel"]).OrderBy(x => x));
                // The pre-user record should now point at the new user, with Status 4 and the
                // steps 0 to 4 listed.
                Assert.Equal((user.Id, 4, "[0,1,2,3,4]"), ((string)_app.Server.State.Registering[guid]["UserId"], (int)_app.Server.State.Registering[guid]["Status"],
                    _app.Server.State.Registering[guid]["Steps"]?.ToJsonString()));
            }
        }

        /// <summary>The itsme button, the person confirming at the identity provider, the link back to the app.</summary>
        Uri Itsme(LoginViewModel login, string email, string phone)
        {
            // The itsme button opens the identity provider's address on the device, which the test
            // setup records.
            _app.Do(() => login.LoginWithItsmeCommand.Execute(null));
            Assert.True(_app.WaitFor(() => DeviceSetup.OpenedUris.Any()));
            // Redirects are not followed, so the Location header of the reply is the link back to
            // the app and can be handed to it.
            using var browser = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
            // The person's details are appended to the opened address as extra query parameters,
            // each value escaped.
            return browser.GetAsync(DeviceSetup.OpenedUris.Last() + "&given_name=Eva&family_name=Claes&gender=female&email=" +
                Uri.EscapeDataString(email) + "&phone_number=" + Uri.EscapeDataString(phone)).Result.Headers.Location;
        }

        /// <summary>
        /// Runs the given action on Dispose, so a using declaration can undo a change when the test
        /// ends, whether it passes or fails.
        /// </summary>
        sealed class Finally : IDisposable
        {
            readonly Action _action;
            public Finally(Action action) => _action = action;
            public void Dispose() => _action();
        }

        /// <summary>
        /// Builds a token of three dot-separated parts with the claims JSON as the middle part, in
        /// base64url: the padding '=' is trimmed, '+' becomes '-' and '/' becomes '_'. For example,
        /// claims that encode to "ab+/cd==" become "ab-_cd".
        /// </summary>
        static string Jwt(string claims) => "e30." + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(claims)).TrimEnd('=').Replace('+', '-').Replace('/', '_') + ".sig";

        [Fact]
        public void ItsmeRegistersANewPersonThenSignsThemIn()
        {
            var email = "eva." + Guid.NewGuid().ToString("N").Substring(0, 6) + "@example.com";
            // The link handed to the app is kept in ContextHelper, so it is cleared when the test
            // ends.
            using var clear = new Finally(() => ContextHelper.deepLinking = null);
            var link = Itsme(ToLogin(), email, "+32470444555");
            _app.Do(() => Xamarin.Forms.Application.Current.SendOnAppLinkRequestReceived(link));
            Assert.True(_app.WaitFor(() => _app.Page is RegisterWithItsMe), ScreenReader.Read());
            var register = _app.ViewModel<RegisterWithItsMeViewModel>();
            Assert.Equal(("Eva", "Claes", email, "+32470444555"), (register.FirstName, register.LastName, register.Email, register.PhoneNumber));
            // Pressing next before the consents are ticked leaves the page where it is.
            _app.Do(() => register.NextStepCommand.Execute(null));
            Assert.IsType<RegisterWithItsMe>(_app.Page);
            _app.Do(() => { register.SelectAcceptedCommand.Execute(register.GdprTermsCell1); register.SelectAcceptedCommand.Execute(register.GdprTermsCell2); register.NextStepCommand.Execute(null); });
            Assert.True(_app.WaitFor(() => _app.Page is GDPROptins), ScreenReader.Read());
            lock (_app.Server.State)
                Assert.True((bool)_app.Server.State.UserByEmail(email).Profile["IsItsMe"]);

            var login = ToLogin();
            _app.Do(() => login.LoginWithItsmeCommand.Execute(null));
            // Handing the app the same link a second time should fail with the white label's three
            // error texts joined by newlines, and set the third itsme case.
            _app.Do(() => Xamarin.Forms.Application.Current.SendOnAppLinkRequestReceived(link));
            var itsme = ((IWhiteLabelSettings)_app.Shell).WhiteLabelSettings.itsme;
            Shows(itsme.Error1.en + "\n" + itsme.Error2.en + "\n" + itsme.Error3.en);
            Assert.True(login.IsItsMeCase3);
            link = Itsme(login, email, "+32470444555");
            // A new link's code, the part of the query after "?code=", is put in place as a deep
            // link before a restart, which should sign the person straight in.
            ContextHelper.deepLinking = new DeepLinkingDTO { code = link.Query.Substring("?code=".Length) };
            _app.Start(0);
            Assert.True(_app.WaitFor(() => _app.Shell.PagesManager.MasterDetailPage != null), ScreenReader.Read());
            Assert.Equal(email, _app.Shell.GetUser<LorreVikProfile>().Email);
        }

        [Fact]
        public void SocialSignInsLogInKnownAccountsAndStartRegistrationForNewOnes()
        {
            var known = Account("+32470555666");
            var login = ToLogin();
            // The Apple sign-in reads its token and name from these environment variables; the
            // token's e-mail is that of a known account, so it should lead home.
            Environment.SetEnvironmentVariable("DORVENO_APPLE_ID_TOKEN", Jwt("{\"sub\":\"apple-1\",\"email\":\"" + known + "\"}"));
            // A name given as one word, with no "first;last" separator.
            Environment.SetEnvironmentVariable("DORVENO_APPLE_NAME", "Cher");
            try { _app.Do(() => login.LoginWithAppleCommand.Execute(null)); }
            finally { Environment.SetEnvironmentVariable("DORVENO_APPLE_ID_TOKEN", null); Environment.SetEnvironmentVariable("DORVENO_APPLE_NAME", null); }
            Assert.True(_app.WaitFor(() => _app.Shell.PagesManager.MasterDetailPage != null), ScreenReader.Read());
            Assert.Equal(known, _app.Shell.GetUser<LorreVikProfile>().Email);

            login = ToLogin();
            Environment.SetEnvironmentVariable("DORVENO_GOOGLE_ID_TOKEN", Jwt("{\"sub\":\"g-7\",\"email\":\"greta@example.com\",\"given_name\":\"Greta\",\"family_name\":\"Smet\"}"));
            try { _app.Do(() => login.GoogleLogin.Execute(null)); }
            finally { Environment.SetEnvironmentVariable("DORVENO_GOOGLE_ID_TOKEN", null); }
            // The Google address has no account, so registration starts on the consent page with
            // the Google names and flag already on the user.
            Assert.True(_app.WaitFor(() => _app.Page is GDPRPage), ScreenReader.Read());
            Assert.Equal(("Greta", true), (_app.Shell.GetUser<LorreVikProfile>().FirstName, _app.Shell.GetUser<LorreVikProfile>().IsGoogle));
            // Her registration goes on with the number and the names, and logs her in with the Google account.
            var gdpr = _app.ViewModel<GDPRViewModel>();
            _app.Do(() => { gdpr.SelectAcceptedCommand.Execute(gdpr.GdprTermsCell1); gdpr.SelectAcceptedCommand.Execute(gdpr.GdprTermsCell2); gdpr.NextStepCommand.Execute(null); });
            VerifyNumber("0470 55 77 88");
            Assert.True(_app.WaitFor(() => _app.Page is RegisterNamesPage), ScreenReader.Read());
            var names = _app.ViewModel<RegisterNamesViewModel>();
            // Only the gender is set here; the names came from the Google token, so the step goes
            // on without them being typed.
            _app.Do(() => { names.GenderValue = 2; names.Register.Execute(null); });
            Assert.True(_app.WaitFor(() => _app.Page is GDPROptins), ScreenReader.Read());
            Assert.Equal("greta@example.com", _app.Shell.GetUser<LorreVikProfile>().Email);

            login = ToLogin();
            _app.Do(() => login.FBLogin.Execute(null));
            var page = Assert.IsType<ExternalLogin>(_app.Page);
            using var browser = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
            // The web view's address is fetched with an e-mail appended and without redirects, so
            // the Location header is the address the login page would send back.
            var back = browser.GetAsync(((Xamarin.Forms.UrlWebViewSource)_app.ViewModel<ExternalLoginViewModel>().Source).Url + "&email=frank@example.com").Result.Headers.Location;
            // Sending that address as a navigation of the page's web view is what lets the app
            // read the result, as a real browser navigation would.
            _app.Do(() => ((Xamarin.Forms.WebView)page.FindByName("webBrowser")).SendNavigating(new Xamarin.Forms.WebNavigatingEventArgs(Xamarin.Forms.WebNavigationEvent.NewPage, null, back.ToString())));
            Assert.True(_app.WaitFor(() => _app.Page is GDPRPage), ScreenReader.Read());
            Assert.Equal(("frank@example.com", true), (_app.Shell.GetUser<LorreVikProfile>().Email, _app.Shell.GetUser<LorreVikProfile>().IsFacebook));
        }

        [Fact]
        public void NewCustomerGivesNamesAndCredentialsWhichAreChecked()
        {
            // The app runs in French here, so the literal messages below are the French texts.
            var login = ToLogin("fr");
            var email = "jan." + Guid.NewGuid().ToString("N").Substring(0, 6) + "@example.com";
            RegisterNumber(login, "0470 55 66 77");
            Assert.True(_app.WaitFor(() => _app.Page is RegisterNamesPage), ScreenReader.Read());
            var names = _app.ViewModel<RegisterNamesViewModel>();
            // Three presses: no names, then names without a gender, then a gender; only the first
            // two are expected to show a message.
            _app.Do(() => names.Register.Execute(null));
            _app.Do(() => { names.FirstName = "jan"; names.LastName = "peeters"; names.Register.Execute(null); });
            _app.Do(() => { names.GenderValue = 1; names.Register.Execute(null); });
            var credentials = _app.ViewModel<RegisterCredentialsViewModel>();
            // Mismatched passwords are shown first; once they match, the existing address gives
            // ExistingEmail.
            _app.Do(() => { credentials.Email = "tester@example.com"; credentials.Password = "Secret123"; credentials.PasswordConfirmation = "Secret124"; credentials.Register.Execute(null); });
            _app.Do(() => { credentials.PasswordConfirmation = "Secret123"; credentials.Register.Execute(null); });
            Shows("Ce champ est obligatoire.", "Veuillez choisir un genre.", Text("PasswordConfirmation"), Text("ExistingEmail"));
            _app.Do(() => { credentials.Email = email; credentials.Register.Execute(null); });

            Assert.True(_app.WaitFor(() => _app.Page is GDPROptins), ScreenReader.Read());
            lock (_app.Server.State)
            {
                var user = _app.Server.State.UserByEmail(email).Profile;
                // The names typed in lower case are saved capitalised, gender 1 is saved as Male,
                // and French is expected as LanguageId 2.
                Assert.Equal(("Jan", "Peeters", "Male", 2), ((string)user["FirstName"], (string)user["LastName"], (string)user["Gender"], (int)user["LanguageId"]));
            }
        }

        [Fact]
        public void MemberOfARunningPromotionGetsTheGiftAndIsRegisteredAsMember()
        {
            // Starts a promotion on the server for this test; the finally block ends it again so
            // later registrations are not affected.
            Promotion("{\"promoId\": \"WELCOME\"}");
            try
            {
                RegisterNumber(ToLogin(), "0470 99 88 77");
                Assert.True(_app.WaitFor(() => _app.Page is RegisterMemberNumber), ScreenReader.Read());
                var member = _app.ViewModel<RegisterMemberNumberViewModel>();
                // The member number is looked up on the server, which should lead to the
                // promotion's details.
                _app.Do(() => { member.MemberNumber = "7004512"; member.NextStepCommand.Execute(null); });
                Assert.True(_app.WaitFor(() => _app.Page is PromoDetails), ScreenReader.Read());
                var promo = _app.ViewModel<PromoDetailsViewModel>();
                _app.Do(() => promo.NextStepCommand.Execute(null));
                // Sending without an address is refused with this literal message.
                Shows("please check all fields");
                _app.Do(() =>
                {
                    (promo.MemberInfo.sentStreet, promo.MemberInfo.sentHouseNumber, promo.MemberInfo.sentPostalCode, promo.MemberInfo.sentCity) = ("Rue Haute", "12", "1000", "Bruxelles");
                    promo.NextStepCommand.Execute(null);
                });
                Assert.True(_app.WaitFor(() => _app.Page is RegisterNamesPage), ScreenReader.Read());
                var names = _app.ViewModel<RegisterNamesViewModel>();
                // The names and, below, the e-mail come from the member record and are already
                // filled in.
                Assert.Equal(("Marie", "Dubois"), (names.FirstName, names.LastName));
                _app.Do(() => { names.GenderValue = 2; names.Register.Execute(null); });
                var credentials = _app.ViewModel<RegisterCredentialsViewModel>();
                Assert.Equal("marie.dubois@example.com", credentials.Email);
                _app.Do(() => { credentials.Password = credentials.PasswordConfirmation = "Secret123"; credentials.Register.Execute(null); });

                Assert.True(_app.WaitFor(() => _app.Page is GDPROptins), ScreenReader.Read());
                // The server logs the gift it would post, with the name and the address typed
                // above.
                Assert.Contains("Post to Marie Dubois, Rue Haute 12, 1000 Bruxelles: gift of promotion WELCOME", _app.Server.Log);
                lock (_app.Server.State)
                {
                    var user = _app.Server.State.UserByEmail("marie.dubois@example.com").Profile;
                    Assert.Equal(("7004512", true), ((string)user["MemberShipId"], (bool)user["IsMember"]));
                }
            }
            finally
            {
                Promotion("{}");
            }
        }

        /// <summary>What the operator does: POST /__operator/whitelabels/0/promotion.</summary>
        void Promotion(string json)
        {
            // The proxy is bypassed so the request goes straight to the server's operator address.
            using var http = new HttpClient(new HttpClientHandler { UseProxy = false });
            var r = http.PostAsync(_app.Server.ProxyUrl + "/__operator/whitelabels/0/promotion", new StringContent(json, System.Text.Encoding.UTF8, "application/json")).Result;
            // The reply body is the failure message, so a refused promotion shows why.
            Assert.True(r.IsSuccessStatusCode, r.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void ConsentAndCodeStepsHoldBackUntilDoneAndLaterSkipsTheLookup()
        {
            var login = ToLogin();
            _app.Do(() => login.Register.Execute(null));
            var gdpr = _app.ViewModel<GDPRViewModel>();
            // Only the first consent is ticked, so pressing next must leave the page where it is.
            _app.Do(() => { gdpr.SelectAcceptedCommand.Execute(gdpr.GdprTermsCell1); gdpr.NextStepCommand.Execute(null); });
            Assert.IsType<GDPRPage>(_app.Page);
            // The second consent is accepted through the terms page, which should tick the cell as
            // well.
            _app.Do(() => gdpr.SelectTermsAccepted.Execute(gdpr.GdprTermsCell2));
            _app.Do(() => _app.ViewModel<DorveNo.Terms.ViewModels.MainPageViewModel>().AcceptExecute());
            Assert.True(gdpr.GdprTermsCell2.IsAccepted);
            _app.Do(() => gdpr.NextStepCommand.Execute(null));
            var subscribe = _app.ViewModel<SubscribePhoneNumberViewModel>();
            _app.Do(() => { subscribe.PhoneNumber = "0470 99 88 77"; subscribe.NextStepCommand.Execute(null); });
            Assert.True(_app.WaitFor(() => _app.Page is CheckPhoneNumberPage), ScreenReader.Read());
            var check = _app.ViewModel<CheckPhoneNumberPageViewModel>();
            var first = _app.Server.LastSmsCode("+32470998877");
            Enter(check, ((int.Parse(first) + 1) % 10000).ToString("0000"));
            _app.Do(() => check.NextStepCommand.Execute(null));
            Shows(Text("CodeFailed"));
            // Counting the server log before the new request shows that a new SMS was sent, and
            // the empty first box shows the old input was cleared.
            var sent = _app.Server.Log.Count;
            _app.Do(() => check.NewSmsRequestCommand.Execute(null));
            Assert.True(_app.WaitFor(() => _app.Server.Log.Count > sent && check.CodeNum1 == ""));
            // Cancelling the verification skips the customer lookup, so the names page opens with
            // no first name even for a number the server knows.
            _app.Do(() => check.CancelVerificationCommand.Execute(null));

            Assert.True(_app.WaitFor(() => _app.Page is RegisterNamesPage), ScreenReader.Read());
            Assert.Null(_app.ViewModel<RegisterNamesViewModel>().FirstName);
        }
    }
}
