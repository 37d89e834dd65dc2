// Stands in for the phone's sign-in services (Google, Apple, fingerprint). Google: the account is the ID token a run
// gives in DORVENO_GOOGLE_ID_TOKEN (a JWT; its "sub" is the id, its email and names fill the profile), none given: the
// user cancelled; a sign-out forgets the account, while the ID token the sign-in gave stays readable. Apple hands on
// to the Xamarin.AppleSignIn stand-in. The fingerprint is accepted unless DORVENO_BIOMETRIC is "fail"; the answer goes
// to the shell as the phone's handler does.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DorveNo.Common.Interfaces;
using DorveNo.Common.Services;
using DorveNo.DataTransferObjects.DTO;
using MobileFabric.Infrastructure.Classes;
using Xamarin.AppleSignIn;
using Xamarin.Forms;

namespace DorveNo.Phone.Services
{
    public sealed class GoogleSignIn : IGoogleSigninService
    {
        string _id, _idToken;

        public event EventHandler UserIsLoaded;

        public void GoogleSignin()
        {
            var raw = Environment.GetEnvironmentVariable("DORVENO_GOOGLE_ID_TOKEN");
            Asked.Record("google sign-in" + (string.IsNullOrEmpty(raw) ? " cancelled" : ""));
            if (string.IsNullOrEmpty(raw))
                return;
            _idToken = raw;
            var claims = JwtToken.Parse(raw).Payload;
            _id = claims.TryGetValue("sub", out var sub) ? sub?.ToString() : null;
            // The sender is the profile the account fills in, as the phone's handler gives it.
            UserIsLoaded?.Invoke(new LorreVikProfile { IsGoogle = true, GoogleId = _id, Email = Claim(claims, "email"),
                FirstName = Claim(claims, "given_name"), LastName = Claim(claims, "family_name") }, EventArgs.Empty);
        }

        public void GoogleSignout()
        {
            Asked.Record("google sign-out");
            _id = null;
        }

        public string GetGoogleId() => _id;

        public string GetIDToken() => _idToken;

        public string GetAccessToken() => null;

        static string Claim(IDictionary<string, object> claims, string name) => claims.TryGetValue(name, out var v) ? v?.ToString() : null;
    }

    public sealed class AppleSignIn : IAppleSignInService
    {
        readonly AppleSignInService _service = new AppleSignInService();

        public bool Callback(string url) => _service.Callback(url);

        public Task<AppleAccount> SignInAsync()
        {
            Asked.Record("apple sign-in");
            return _service.SignInAsync();
        }
    }

    public sealed class Biometrics : IBiometricServices
    {
        public bool Initialized { get; set; } = true;

        public void AskBiometric()
        {
            var ok = Asked.Setting("DORVENO_BIOMETRIC", "ok") != "fail";
            Asked.Record("fingerprint " + (ok ? "accepted" : "refused"));
            Device.BeginInvokeOnMainThread(() => (MobileFabricApplication.ShellViewModel as IWhiteLabelSettings)?.RaiseBioMetricAnalyseDone(ok));
        }
    }
}
