/*
 * These tests drive the profile-area features through their view models on a shared app fixture,
 * and check both what the app shows and what the fake server recorded. Each test starts a fresh
 * phone through ToLogin or LogInNewUser, and sign-in stores the home page type in _home so AtHome
 * can later tell when a save led back home. Said counts the dialogs before an action and waits for
 * a new one, so error paths are checked by the exact text shown. Where a confirmation must be
 * answered, Dialogs.Answerer picks the first button and is cleared in a finally block so later
 * tests are not auto-answered.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using DorveNo.Common.Interfaces;
using DorveNo.DataTransferObjects.DTO;
using DorveNo.Onboarding.ViewModels;
using DorveNo.Onboarding.Views;
using DorveNo.Operations.Profile;
using DorveNo.Phone;
using MobileFabric.Infrastructure.Classes;
using DorveNo.Profile.ViewModels;
using DorveNo.Profile.Views;
using Xamarin.Forms;
using Xunit;
using ProfileGdprViewModel = DorveNo.Profile.ViewModels.GDPRViewModel;
using RegisterGdprViewModel = DorveNo.Onboarding.ViewModels.GDPRViewModel;
using TermsViewModel = DorveNo.Terms.ViewModels.MainPageViewModel;

namespace DorveNo.Tests
{
    /// <summary>Profile, password, consents, terms, accessibility and admin skin, reached from home's sliding menu.</summary>
    [Collection("App")]
    public class ProfileTests
    {
        readonly AppFixture _app;
        /// <summary>
        /// Set only once a sign-in reaches home; before that it is null and AtHome is always false.
        /// </summary>
        Type _home;

        public ProfileTests(AppFixture app)
        {
            _app = app;
        }

        bool AtHome => _app.Page.GetType() == _home;

        /// <summary>Does what the user does, then waits for the message the app shows in answer.</summary>
        string Said(Action action)
        {
            // Counting first means a dialog left from an earlier step is never taken as this
            // action's answer; Last() is then the newest one.
            int n = _app.Shell.Dialogs.Count;
            _app.Do(action);
            Assert.True(_app.WaitFor(() => _app.Shell.Dialogs.Count > n), "no message; " + ScreenReader.Read());
            return _app.Shell.Dialogs.Last().Message;
        }

        /// <summary>
        /// Reads in the translator's current language, which is why the profile test switches the
        /// language back to 0 at its end.
        /// </summary>
        static string Text(string key) => DorveNo.Common.Classes.TranslatorManager.GetTranslation(key);

        /// <summary>
        /// Six random digits from 100000 to 999998, because the upper bound of Next is exclusive,
        /// so repeated runs rarely reuse a number on the shared server.
        /// </summary>
        static string NewPhone() => "+32475" + Random.Shared.Next(100000, 999999);

        /// <summary>A new phone: English, through the intro to the Login page.</summary>
        LoginViewModel ToLogin(int edition = 0)
        {
            _app.Start(edition);
            return _app.ToLogin();
        }

        void SignIn(LoginViewModel login, string email, string password)
        {
            _app.Do(() => { login.Email = email; login.Password = password; login.Signin.Execute(null); });
            // No assertion here: a failed sign-in stays on Login and is caught by the caller's
            // next check, as with AtHome in the password test.
            _app.WaitFor(() => !(_app.Page is Login));
        }

        /// <summary>An account made on the server (with a verified mobile number), signed in on a new phone: home.</summary>
        string LogInNewUser(int edition = 0, string password = "Secret123!")
        {
            var login = ToLogin(edition);
            // The first 10 of the 32 hex digits of a fresh Guid make each address new, so a server
            // lookup by email finds only this test's account.
            string email = "u" + Guid.NewGuid().ToString("N").Substring(0, 10) + "@example.com";
            // Registration goes straight to the operations layer, bypassing the UI, and blocks on
            // its task; the mobile number is already verified, unlike the admin account in the
            // last test, which has no phone and is asked for one at sign-in.
            Assert.Contains("%#OK#%", ProfileOperations.Register(new LorreVikProfile
            {
                Email = email, Password = password, ConfirmPassword = password, FirstName = "Ann", LastName = "Peeters",
                Phones = new List<PhoneNumber> { new PhoneNumber { number = NewPhone(), numberTypeEnum = "MOBILE", isVerified = 1 } }
            }).GetAwaiter().GetResult());
            SignIn(login, email, password);
            // A master-detail page exists only once the signed-in shell with its menu is up, so
            // the page type recorded next is home.
            Assert.NotNull(_app.Shell.PagesManager.MasterDetailPage);
            _home = _app.Page.GetType();
            return email;
        }

        Backend.User ServerUser(string email) => _app.Server.State.UserByEmail(email);

        MyProfileViewModel OpenProfile()
        {
            _app.Do(() => _app.Menu.ProfileCommand.Execute(null));
            // Fails at once if the menu command led anywhere but MyProfile.
            Assert.IsType<MyProfile>(_app.Page);
            return _app.ViewModel<MyProfileViewModel>();
        }

        [Fact]
        public void ProfileEditsAreCheckedByTheFormServiceThenSavedToTheServer()
        {
            var email = LogInNewUser();
            var vm = OpenProfile();
            Assert.Equal(("Ann", "Peeters", email), (vm.FirstName, vm.LastName, vm.Email));

            // An empty first name gets the server's English "mandatory" form text, and "ann@" gets
            // its "email" text.
            Assert.Equal((string)_app.Server.State.FormTexts["mandatory"]["en"], Said(() => { vm.FirstName = ""; vm.SaveCommand.Execute(null); }));
            Assert.Equal((string)_app.Server.State.FormTexts["email"]["en"], Said(() => { vm.FirstName = "Ann"; vm.Email = "ann@"; vm.SaveCommand.Execute(null); }));
            // Both checks failed, so the page stays put and the server email is still the original
            // one.
            Assert.IsType<MyProfile>(_app.Page);
            Assert.Equal(email, (string)ServerUser(email).Profile["Email"]);

            _app.Do(() =>
            {
                // Expected on the server: "anna" saved as "Anna", GenderValue 2 as "Female",
                // IsTwoFactorEnabled 2 as true, the toggled deaf-mute flag as 1 and "nl" as
                // LanguageId 1.
                vm.FirstName = "anna"; vm.Email = "New." + email; vm.GenderValue = 2; vm.IsTwoFactorEnabled = 2;
                vm.DeafMute.Execute(null);
                vm.ChooseLanguage.Execute("nl");
                vm.SaveCommand.Execute(null);
            });
            Assert.True(_app.WaitFor(() => AtHome), ScreenReader.Read());
            // The lookup uses "new." in lower case while "New." was typed, so the server is
            // expected to store the address lower-cased.
            var p = ServerUser("new." + email).Profile;
            Assert.Equal(("Anna", "Female", 1, 1, true), ((string)p["FirstName"], (string)p["Gender"], (int)p["Deaf_Mute"], (int)p["LanguageId"], (bool)p["TwoFactorEnabled"]));
            // Switches the translator back to language 0, so later tests that compare against
            // Text(...) read English again.
            _app.Do(() => DorveNo.Common.Classes.TranslatorManager.ChangeLanguage(0, _app.Shell));
        }

        [Fact]
        public void AChangedPhoneNumberIsVerifiedBySmsCodeBeforeItCounts()
        {
            var email = LogInNewUser();
            var vm = OpenProfile();
            var phone = NewPhone();
            _app.Do(() => { vm.PhoneNumber = phone; vm.SaveCommand.Execute(null); });

            Assert.True(_app.WaitFor(() => _app.Page is CheckPhoneNumberPage), ScreenReader.Read());
            var check = _app.ViewModel<CheckPhoneNumberPageViewModel>();
            // The fake server keeps the last SMS code sent to each number; its four digits go into
            // the four single-character fields.
            var code = _app.Server.LastSmsCode(phone);
            _app.Do(() => { check.CodeNum1 = code.Substring(0, 1); check.CodeNum2 = code.Substring(1, 1); check.CodeNum3 = code.Substring(2, 1); check.CodeNum4 = code.Substring(3, 1); check.NextStepCommand.Execute(null); });

            Assert.True(_app.WaitFor(() => AtHome), ScreenReader.Read());
            // The saved number replaces the first phone on the server profile and is marked
            // verified.
            var saved = ServerUser(email).Profile["Phones"][0];
            Assert.Equal((phone, 1), ((string)saved["number"], (int)saved["isVerified"]));
        }

        [Fact]
        public void TheNewPasswordWorksAtTheNextLogin()
        {
            var email = LogInNewUser();
            var profile = OpenProfile();
            _app.Do(() => profile.ModifyPassword.Execute(null));
            var vm = _app.ViewModel<ChangePasswordViewModel>();

            // The cases run from a mismatched confirmation, to the server's password rule, to a
            // wrong old password, to success; only the last changes anything, so "Secret123!"
            // stays the right old password until then.
            string Save(string old, string pw, string confirm) => Said(() => { vm.OldPassword = old; vm.NewPassword = pw; vm.ConfirmPassword = confirm; vm.SaveCommand.Execute(null); });
            Assert.Equal(Text("PasswordConfirmation"), Save("Secret123!", "Better456!", "Better457!"));
            Assert.Equal((string)_app.Server.State.FormTexts["password"]["en"], Save("Secret123!", "short", "short"));
            Assert.Equal(Text("OldPasswordIncorrect"), Save("Wrong123!", "Better456!", "Better456!"));
            Assert.Equal("Your password has been changed.", Save("Secret123!", "Better456!", "Better456!"));
            Assert.True(_app.WaitFor(() => _app.Page is MyProfile), ScreenReader.Read());

            // Logout asks for confirmation; the first button is taken as the answer.
            Dialogs.Answerer = d => d.Buttons[0];
            try { _app.Do(() => _app.ViewModel<MyProfileViewModel>().LogoutCommand.Execute(null)); }
            finally { Dialogs.Answerer = null; }
            var login = _app.ViewModel<LoginViewModel>();
            // After the change the old password is refused, and the app stays on Login.
            Assert.Equal(Text("WrongUserPassMesage"), Said(() => { login.Email = email; login.Password = "Secret123!"; login.Signin.Execute(null); }));
            Assert.IsType<Login>(_app.Page);
            SignIn(login, email, "Better456!");
            Assert.True(AtHome, ScreenReader.Read());
        }

        [Fact]
        public void ConsentsAreSavedAndGdprRequestsMailedFromTheProfile()
        {
            var email = LogInNewUser();
            var profile = OpenProfile();
            _app.Do(() => profile.GoToPersonalDataCommand.Execute(null));
            var vm = _app.ViewModel<ProfileGdprViewModel>();
            var news = vm.GdprOptions.Single(o => o.GDPROption.code == "NEWS");
            // A new account starts with the NEWS consent not accepted.
            Assert.False(news.IsAccepted);

            _app.Do(() => { vm.SelectAcceptedCommand.Execute(news); vm.NextStepCommand.Execute(null); });
            Assert.True(_app.WaitFor(() => _app.Page is MyProfile), ScreenReader.Read());
            // Next saves the choice and returns to the profile; the server copy must hold NEWS as
            // accepted.
            Assert.Contains(ServerUser(email).Profile["GDPROptions"].AsArray(), o => (string)o["Code"] == "NEWS" && (bool)o["IsAccepted"]);

            _app.Do(() => profile.GoToPersonalDataCommand.Execute(null));
            vm = _app.ViewModel<ProfileGdprViewModel>();
            // Reopening the page reads the saved consent back from the server as accepted.
            Assert.True(vm.GdprOptions.Single(o => o.GDPROption.code == "NEWS").IsAccepted);
            var request = vm.Functions.First();
            // Mails to the first request's recipient are counted before anything is sent.
            int mails = _app.Server.Log.Count(l => l.StartsWith("Mail to " + request.emailRecipient));
            // The first run has no answerer, so its confirmation is left unanswered; only the
            // second, confirmed run may add a mail, and the check below wants exactly one with the
            // request's title sent from this user.
            _app.Do(() => vm.GDPRMailCommand.Execute(request));
            Dialogs.Answerer = d => d.Buttons[0];
            try { _app.Do(() => vm.GDPRMailCommand.Execute(request)); }
            finally { Dialogs.Answerer = null; }
            Assert.True(_app.WaitFor(() => _app.Server.Log.Count(l => l.StartsWith("Mail to " + request.emailRecipient)) > mails));
            Assert.Equal(mails + 1, _app.Server.Log.Count(l => l.StartsWith("Mail to " + request.emailRecipient + ": " + request.emailTitle) && l.EndsWith("(from " + email + ")")));
        }

        [Fact]
        public void AConsentDocumentOpenedAtRegistrationIsAcceptedOnTheTermsPage()
        {
            var login = ToLogin();
            _app.Do(() => login.Register.Execute(null));
            var gdpr = _app.ViewModel<RegisterGdprViewModel>();
            var terms1 = gdpr.GdprTermsCell1;
            // Tapping the first terms cell at registration opens the Terms page with its validate
            // button shown.
            _app.Do(() => gdpr.SelectTermsAccepted.Execute(terms1));
            var terms = _app.ViewModel<TermsViewModel>();
            Assert.IsType<DorveNo.Terms.Views.Terms>(_app.Page);
            Assert.True(terms.IsValidateVisible);
            Assert.Equal("https://api-server.example/WhiteLabel/files/terms.html", terms.Html);
            _app.Do(() => terms.AcceptCommand.Execute(null));
            Assert.IsType<DorveNo.Onboarding.Views.GDPRPage>(_app.Page);
            // Accepting returns to the same GDPR view model instance, so the accepted flag lands
            // on the cell that was tapped.
            Assert.Same(gdpr, _app.ViewModel<RegisterGdprViewModel>());
            Assert.True(terms1.IsAccepted);
        }

        [Fact]
        public void TheMenuTermsEntryShowsTheWhiteLabelTerms()
        {
            LogInNewUser();
            _app.Do(() => _app.Menu.TermsClickCommand.Execute(null));
            var page = Assert.IsType<DorveNo.Terms.Views.MainPage>(_app.Page);
            // The expected address is the English terms file of the first white label.
            var file = (string)_app.Server.State.WhiteLabels[0].Settings["terms"]["file"]["en"];
            Assert.Equal(file, ((UrlWebViewSource)page.FindByName<WebView>("browser").Source).Url);

            // Opened for a consent's help file, the page shows that file.
            var help = (string)_app.Server.State.WhiteLabels[0].Settings["gdpr"]["gdprTerms"]["privacyNote"]["en"];
            var parameters = new NavigationParameters();
            // The option rides under the "ValidatingGDPROption" key, and the page is named by its
            // assembly-qualified type name.
            parameters.Parameters.Add("ValidatingGDPROption", new DorveNo.Common.Classes.GDPROption { code = "HelpButton", helpFileLocation = new DorveNo.Common.Classes.MultiLangualText { en = help } });
            _app.Do(() => _app.Shell.NavigateToModulePage("DorveNo.Terms.Views.MainPage, DorveNo.Terms", false, parameters));
            page = Assert.IsType<DorveNo.Terms.Views.MainPage>(_app.Page);
            Assert.Equal(help, ((UrlWebViewSource)page.FindByName<WebView>("browser").Source).Url);
        }

        [Fact]
        public void TheDeafMuteSwitchIsSavedToTheProfile()
        {
            var email = LogInNewUser();
            // An ordinary user gets no adminSettings entry in the menu.
            Assert.DoesNotContain(_app.Menu.MenuList, m => m.Module?.Title == "adminSettings");
            _app.OpenMenuEntry("AccessibilityInfoMin");
            var vm = _app.ViewModel<DorveNo.Accessibility.ViewModels.MainPageViewModel>();
            Assert.False(vm.IsDeafMute);

            _app.Do(() => vm.DeafMute.Execute(null));
            Assert.True(vm.IsDeafMute);
            // The server is updated in the background, so the test waits; the flag is also kept
            // locally as a persistent property.
            Assert.True(_app.WaitFor(() => (int?)ServerUser(email).Profile["Deaf_Mute"] == 1));
            Assert.True(_app.Shell.LoadPersistentProperty<bool>("IsDeafMute", false));
        }

        [Fact]
        public void AnAdminPicksASkinAndTheAppTakesItsBranding()
        {
            SignIn(ToLogin(), "tester@example.com", "Tester123!");
            // No phone on the account yet: the number is asked, and its verification put off.
            var subscribe = _app.ViewModel<SubscribePhoneNumberViewModel>();
            _app.Do(() => { subscribe.PhoneNumber = NewPhone(); subscribe.NextStepCommand.Execute(null); });
            Assert.True(_app.WaitFor(() => _app.Page is CheckPhoneNumberPage), ScreenReader.Read());
            _app.Do(() => _app.ViewModel<CheckPhoneNumberPageViewModel>().CancelVerificationCommand.Execute(null));
            // Home is recorded only after verification is put off, since sign-in stopped at the
            // phone pages first.
            _home = _app.Page.GetType();

            _app.OpenMenuEntry("adminSettings");
            var page = (DorveNo.AdminSettings.Views.MainPage)_app.Page;
            var vm = (DorveNo.AdminSettings.ViewModels.MainPageViewModel)page.ViewModel;
            // Exactly two skins, in this order; index 1 is "Night".
            Assert.Equal(new[] { "Touring", "Night" }, vm.Skins.Select(s => s.Name));
            // The selection is set on the page's list view rather than on the view model, so it
            // goes through the same path as a tap.
            _app.Do(() => page.FindByName<ListView>("listSkins").SelectedItem = vm.Skins[1]);
            _app.Do(() => vm.ValidateCommand.Execute(null));

            Assert.True(_app.WaitFor(() => AtHome), ScreenReader.Read());
            // The chosen skin's branding replaces the white-label settings, and the application
            // property "Skin" keeps the chosen Skin.
            Assert.Equal("#ffd200", ((IWhiteLabelSettings)_app.Shell).WhiteLabelSettings.global.primaryButton.backgroundColor);
            Assert.Equal("Night", ((Skin)_app.Shell.GetApplicationProperty("Skin")).Name);
        }
    }
}
