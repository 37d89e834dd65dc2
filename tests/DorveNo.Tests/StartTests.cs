/*
 * Checks the first start of edition 0 and an account's round trip through ProfileOperations
 * against the fixture's server. The account is registered, logs in and reads its profile back, and
 * an UnauthorizedAccessException is expected for a wrong password or for a token the server never
 * issued.
 */
using System;
using System.Threading.Tasks;
using DorveNo.Common.Interfaces;
using DorveNo.DataTransferObjects.DTO;
using DorveNo.Onboarding.Views;
using DorveNo.Operations.Profile;
using Xunit;

namespace DorveNo.Tests
{
    [Collection("App")]
    public class StartTests
    {
        readonly AppFixture _app;

        public StartTests(AppFixture app)
        {
            _app = app;
        }

        [Fact]
        public void NewUserOfTheAssistanceEditionStartsOnTheLanguagePageWithTheServersWhiteLabel()
        {
            _app.Start(0);

            Assert.IsType<LanguagePage>(_app.Page);
            Assert.NotNull(((IWhiteLabelSettings)_app.Shell).WhiteLabelSettings);
        }

        [Fact]
        public async Task AnAccountRegisteredThroughProfileOperationsLogsInAndReadsItsProfile()
        {
            _app.Start(0);
            var profile = new LorreVikProfile { Email = "ann@example.com", Password = "Secret123!", ConfirmPassword = "Secret123!", FirstName = "Ann", LastName = "Peeters" };

            // The reply to Register is only searched for its success marker. Login's third
            // argument is 0, as in the other test classes.
            Assert.Contains("%#OK#%", await ProfileOperations.Register(profile));
            string token = await ProfileOperations.Login("ann@example.com", "Secret123!", 0);

            Assert.Equal("Ann", (await ProfileOperations.GetProfile(token)).FirstName);
            await Assert.ThrowsAsync<UnauthorizedAccessException>(() => ProfileOperations.Login("ann@example.com", "wrong", 0));
            await Assert.ThrowsAsync<UnauthorizedAccessException>(() => ProfileOperations.GetProfile("not-issued"));
        }
    }
}
