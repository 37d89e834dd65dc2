/*
 * Each public call hands a blocking Get or Post to Execute from the base class, which receives the
 * response and produces the typed result. Login and ChangePassword filter one ServiceException
 * error code each and rethrow it as UnauthorizedAccessException, keeping the server's message and
 * the original as inner exception. GetAppleLogin is the one async call and bypasses Execute.
 */
using MobileFabric.Communication.Classes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using DorveNo.Common.Classes;
using DorveNo.DataTransferObjects.DTO;
using DorveNo.DataTransferObjects.DTO.Apple;

namespace DorveNo.ServiceAgents.Profile
{
    /// <summary>
    /// Agent for the account API (api/Account) of the backend: sign-in, registration, profile,
    /// phone checks and GDPR. Every call builds its own HttpClient; a token, when given, is sent
    /// as a bearer header.
    /// </summary>
    public class ProfileServiceAgents : BaseServiceAgent
    {
        /// <summary>
        /// Paths are appended directly, so the base must end with a slash: this base plus "Login"
        /// gives the api/Account/Login endpoint.
        /// </summary>
        private string _urlBackEnd = "https://backend.example/api/Account/";

        public ProfileServiceAgents(HttpClient httpClient) : base(httpClient)
        {
        }

        /// <summary>
        /// Blocks on Result. By default GetAsync buffers the whole body, so the returned response
        /// stays readable after its client is disposed.
        /// </summary>
        private HttpResponseMessage Get(string path, string token)
        {
            using (var httpClient = new HttpClient())
            {
                // A null or empty token sends no Authorization header, for the anonymous calls.
                if (!string.IsNullOrEmpty(token))
                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                return httpClient.GetAsync(_urlBackEnd + path).Result;
            }
        }

        /// <summary>
        /// Same blocking and disposal behaviour as Get, with the body sent as UTF-8 JSON.
        /// </summary>
        private HttpResponseMessage Post(string path, object body, string token)
        {
            using (var httpClient = new HttpClient())
            {
                if (!string.IsNullOrEmpty(token))
                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                // Json.NET keeps property names as written, so an anonymous object like the Login
                // one becomes {"Email":…,"Password":…,"AppId":…}; a null body becomes the text
                // null.
                var content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
                return httpClient.PostAsync(_urlBackEnd + path, content).Result;
            }
        }

        /// <summary>
        /// Null when the number is not valid; otherwise the number as the server formats it.
        /// </summary>
        public PhoneNumber CheckNumber(string number, string token)
        {
            // A null number is sent as empty; escaping turns "+32 2" into %2B32%202 so the plus is
            // not read as a space.
            return Execute<PhoneNumber>(() => Get("CheckNumber?number=" + Uri.EscapeDataString(number ?? ""), token));
        }

        /// <summary>
        /// "%#OK#%" followed by the new token on success, otherwise the error text to show.
        /// </summary>
        public string Register(LorreVikProfile profile)
        {
            return Execute<string>(() => Post("Register", profile, null));
        }

        /// <summary>
        /// The token or "DoubleAuthNeeded:userId" when a second factor is required. A wrong password comes to the
        /// callers as a plain exception with the server's message, which they read for "password".
        /// </summary>
        public string Login(string email, string password, int appId)
        {
            // The filter catches only WrongPassword; any other ServiceException passes through
            // unchanged.
            try
            {
                return Execute<string>(() => Post("Login", new { Email = email, Password = password, AppId = appId }, null));
            }
            catch (ServiceException e) when (e.ErrorCode == "WrongPassword")
            {
                throw new UnauthorizedAccessException(e.ServiceExceptionMessage, e);
            }
        }

        public LorreVikProfile GetProfile(string token)
        {
            return Execute<LorreVikProfile>(() => Get("GetProfile", token));
        }

        public bool EditProfile(LorreVikProfile profile, string token)
        {
            return Execute<bool>(() => Post("EditProfile", profile, token));
        }

        public string EnableTwoFactorAuth(TwoFactorAuthDTO dto, string token)
        {
            return Execute<string>(() => Post("EnableTwoFactorAuth", dto, token));
        }

        public bool ValidateMemberId(string token)
        {
            return Execute<bool>(() => Get("ValidateMemberId", token));
        }

        public bool SaveGDPROptions(List<GDPROptionDTO> options, string token)
        {
            return Execute<bool>(() => Post("SaveGDPROptions", options, token));
        }

        public bool CreateOrUpdateUserRegistering(UserRegistering userRegistering)
        {
            return Execute<bool>(() => Post("CreateOrUpdateUserRegistering", userRegistering, null));
        }

        public bool LinkUserRegisteringToUser(UserRegistering userRegistering, string token)
        {
            return Execute<bool>(() => Post("LinkUserRegisteringToUser", userRegistering, token));
        }

        /// <summary>
        /// A wrong old password comes to the callers as a plain exception with the server's message, which they read
        /// for "OldPasswordIncorrect".
        /// </summary>
        public bool ChangePassword(string oldPassword, string newPassword, string confirmPassword, string token)
        {
            // Only OldPasswordIncorrect is converted; other errors propagate as they are.
            try
            {
                return Execute<bool>(() => Post("ChangePassword", new { OldPassword = oldPassword, NewPassword = newPassword, ConfirmPassword = confirmPassword }, token));
            }
            catch (ServiceException e) when (e.ErrorCode == "OldPasswordIncorrect")
            {
                throw new UnauthorizedAccessException(e.ServiceExceptionMessage, e);
            }
        }

        /// <summary>
        /// False when the e-mail is unknown.
        /// </summary>
        public bool LostPassword(string email, int appId)
        {
            return Execute<bool>(() => Post("LostPassword", new { Email = email, AppId = appId }, null));
        }

        /// <summary>
        /// The session token goes in the bearer header, while the push token goes in the body as
        /// NotificationToken.
        /// </summary>
        public bool SaveTokenAndOS(string token, string notifToken, string os, int app)
        {
            return Execute<bool>(() => Post("SaveTokenAndOS", new { NotificationToken = notifToken, OS = os, App = app }, token));
        }

        public List<ExternalLoginModel> GetExternalLoginProviders()
        {
            return Execute<List<ExternalLoginModel>>(() => Get("ExternalLogins", null));
        }

        public bool IsRegistered(string token)
        {
            return Execute<bool>(() => Get("IsRegistered", token));
        }

        public FacebookInfos RegisterExternal(string token)
        {
            // The body is null, so the request sends the JSON text null and the token travels only
            // in the header.
            return Execute<FacebookInfos>(() => Post("RegisterExternal", null, token));
        }

        public bool SendVerificationCode(string phoneNumber, int languageId, int appId)
        {
            return Execute<bool>(() => Post("SendVerificationCode", new { Phone = phoneNumber, LanguageId = languageId, AppId = appId }, null));
        }

        public bool VerifyCode(string phoneNumber, string code, string token)
        {
            return Execute<bool>(() => Post("VerifyCode", new { Phone = phoneNumber, Code = code }, token));
        }

        public bool ValidateDoubleAuthCode(DoubleAuthDTO doubleAuthDTO)
        {
            return Execute<bool>(() => Post("ValidateDoubleAuthCode", doubleAuthDTO, null));
        }

        public bool AskSmsTokenCode(string phoneNumber, int appId, int language)
        {
            // The language parameter is sent under the key LanguageId.
            return Execute<bool>(() => Post("AskSmsTokenCode", new { Phone = phoneNumber, AppId = appId, LanguageId = language }, null));
        }

        public string RetrieveSmsToken(string phoneNumber, string code, int appId)
        {
            return Execute<string>(() => Post("RetrieveSmsToken", new { Phone = phoneNumber, Code = code, AppId = appId }, null));
        }

        public string CheckGoogleToken(string tokenGoogle)
        {
            return Execute<string>(() => Post("CheckGoogleToken", new { IdToken = tokenGoogle }, null));
        }

        public string CheckFacebookToken(string tokenFacebook)
        {
            return Execute<string>(() => Post("CheckFacebookToken", new { Token = tokenFacebook }, null));
        }

        /// <summary>
        /// Returns the raw reply, a serialized ServiceResult of string that the caller reads itself.
        /// </summary>
        public async Task<string> GetAppleLogin(AppleUser appleUser)
        {
            // No bearer header is sent, and the body is returned whatever the status code, so the
            // caller must judge success from the serialized ServiceResult.
            using (var client = new HttpClient())
            {
                var content = new StringContent(JsonConvert.SerializeObject(appleUser), Encoding.UTF8, "application/json");
                HttpResponseMessage response = await client.PostAsync(_urlBackEnd + "AppleLogin", content);
                return await response.Content.ReadAsStringAsync();
            }
        }

        public bool SendMail(GDPRMailingButton mailInfo, string token)
        {
            return Execute<bool>(() => Post("SendMail", mailInfo, token));
        }

        public bool SendMailAnonymous(GDPRMailingButton mailInfo)
        {
            return Execute<bool>(() => Post("SendMailAnonymous", mailInfo, null));
        }

        /// <summary>
        /// Null when no customer matches the number.
        /// </summary>
        public TouringCustomerEntitlement GetCustomerInfo(string touringToken, string number, string origin)
        {
            // Only the number is escaped; origin is appended as given, so it must already be
            // URL-safe.
            return Execute<TouringCustomerEntitlement>(() => Get("GetCustomerInfo?number=" + Uri.EscapeDataString(number ?? "") + "&origin=" + origin, touringToken));
        }
    }
}
