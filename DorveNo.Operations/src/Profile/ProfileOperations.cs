/*
 * Gives the app's account features static task-returning entry points. These cover login and
 * registration, profile reads and edits, password changes, phone and SMS code checks, two-factor
 * settings, GDPR options and mails, external provider tokens, notification token storage and
 * customer entitlement lookup. Nearly every method runs a lambda through Task.Run that builds a
 * ProfileServiceAgents around a container-resolved HttpClient, forwards its arguments and disposes
 * the agent when the lambda returns. GetAppleLogin instead awaits the agent directly. The class
 * holds no state, so any token a method needs comes from the caller.
 */
using Microsoft.Practices.Unity;
using MobileFabric.Communication.Models;
using MobileFabric.Infrastructure.Classes;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using DorveNo.Common.Classes;
using DorveNo.DataTransferObjects.DTO;
using DorveNo.DataTransferObjects.DTO.Apple;
using DorveNo.ServiceAgents.Profile;

namespace DorveNo.Operations.Profile
{
    public class ProfileOperations
    {
        /// <summary>
        /// The number and token are passed straight to the agent, and no format check of the phone
        /// number is done at this level.
        /// </summary>
        public static Task<PhoneNumber> CheckNumber(string number, string token)
        {
            return Task.Run(() =>
            {
                using (ProfileServiceAgents agent = new ProfileServiceAgents(MobileFabricApplication.Container.Resolve<HttpClient>()))
                {
                    return agent.CheckNumber(number, token);
                }
            });
        }

        /// <summary>
        /// Register takes no token, only the profile, and the returned string is whatever the agent
        /// produces.
        /// </summary>
        public static Task<string> Register(LorreVikProfile profile)
        {
            return Task.Run(() =>
            {
                using (ProfileServiceAgents agent = new ProfileServiceAgents(MobileFabricApplication.Container.Resolve<HttpClient>()))
                {
                    return agent.Register(profile);
                }
            });
        }

        public static Task<bool> IsRegistered(string token)
        {
            return Task.Run(() =>
            {
                using (ProfileServiceAgents agent = new ProfileServiceAgents(MobileFabricApplication.Container.Resolve<HttpClient>()))
                {
                    return agent.IsRegistered(token);
                }
            });
        }

        /// <summary>
        /// Despite the name, this asks the agent for FacebookInfos tied to the given token and
        /// returns that object.
        /// </summary>
        public static Task<FacebookInfos> RegisterExternal(string token)
        {
            return Task.Run(() =>
            {
                using (ProfileServiceAgents agent = new ProfileServiceAgents(MobileFabricApplication.Container.Resolve<HttpClient>()))
                {
                    return agent.RegisterExternal(token);
                }
            });
        }

        /// <summary>
        /// The email, password and appId are forwarded unmodified, with no trimming or hashing at
        /// this level.
        /// </summary>
        public static Task<string> Login(string email, string password, int appId)
        {
            return Task.Run(() =>
            {
                using (ProfileServiceAgents agent = new ProfileServiceAgents(MobileFabricApplication.Container.Resolve<HttpClient>()))
                {
                    return agent.Login(email, password, appId);
                }
            });
        }

        public static Task<LorreVikProfile> GetProfile(string token)
        {
            return Task.Run(() =>
            {
                using (ProfileServiceAgents agent = new ProfileServiceAgents(MobileFabricApplication.Container.Resolve<HttpClient>()))
                {
                    return agent.GetProfile(token);
                }
            });
        }

        /// <summary>
        /// The bool result comes from the agent, and the profile object passed in is not updated
        /// here.
        /// </summary>
        public static Task<bool> EditProfile(LorreVikProfile profile, string token)
        {
            return Task.Run(() =>
            {
                using (ProfileServiceAgents agent = new ProfileServiceAgents(MobileFabricApplication.Container.Resolve<HttpClient>()))
                {
                    return agent.EditProfile(profile, token);
                }
            });
        }

		public static Task<string> EnableTwoFactorAuth(bool twoFactorValue, string token)
		{
			return Task.Run(() =>
			{
				using (ProfileServiceAgents agent = new ProfileServiceAgents(MobileFabricApplication.Container.Resolve<HttpClient>()))
				{
                    // The flag is wrapped in a TwoFactorAuthDTO because the agent's
                    // EnableTwoFactorAuth takes the DTO rather than a bare bool. Building it
                    // inside the lambda keeps that work off the caller's thread as well.
                    TwoFactorAuthDTO dto=new TwoFactorAuthDTO();
                    dto.IsTwoFactorAuthEnabled = twoFactorValue;
                    return agent.EnableTwoFactorAuth(dto, token);
				}
			});
		}

        public static Task<bool> ValidateMemberId(string token)
        {
            return Task.Run(() =>
            {
                using (ProfileServiceAgents agent = new ProfileServiceAgents(MobileFabricApplication.Container.Resolve<HttpClient>()))
                {
                    return agent.ValidateMemberId(token);
                }
            });
        }

        /// <summary>
        /// The options list is sent as one batch, and a null or empty list is not intercepted
        /// before reaching the agent.
        /// </summary>
        public static Task<bool> SaveGDPROptions(List<GDPROptionDTO> options, string token)
        {
            return Task.Run(() =>
            {
                using (ProfileServiceAgents agent = new ProfileServiceAgents(MobileFabricApplication.Container.Resolve<HttpClient>()))
                {
                    return agent.SaveGDPROptions(options, token);
                }
            });
        }
        
        /// <summary>
        /// Takes no token, unlike LinkUserRegisteringToUser below, which sends the same
        /// UserRegistering type together with a token.
        /// </summary>
        public static Task<bool> CreateOrUpdateUserRegistering(UserRegistering userRegistering)
        {
            return Task.Run(() =>
            {
                using (ProfileServiceAgents agent = new ProfileServiceAgents(MobileFabricApplication.Container.Resolve<HttpClient>()))
                {
                    return agent.CreateOrUpdateUserRegistering(userRegistering);
                }
            });
        }

        public static Task<bool> LinkUserRegisteringToUser(UserRegistering userRegistering, string token)
        {
            return Task.Run(() =>
            {
                using (ProfileServiceAgents agent = new ProfileServiceAgents(MobileFabricApplication.Container.Resolve<HttpClient>()))
                {
                    return agent.LinkUserRegisteringToUser(userRegistering, token);
                }
            });
        }

        /// <summary>
        /// All three password strings go to the agent, and this method does not compare newPassword
        /// with confirmPassword.
        /// </summary>
        public static Task<bool> ChangePassword(string oldPassword, string newPassword, string confirmPassword, string token)
        {
            return Task.Run(() =>
            {
                using (ProfileServiceAgents agent = new ProfileServiceAgents(MobileFabricApplication.Container.Resolve<HttpClient>()))
                {
                    return agent.ChangePassword(oldPassword, newPassword, confirmPassword, token);
                }
            });
        }

        public static Task<bool> ForgottenPassword(string email, int appId)
        {
            return Task.Run(() =>
            {
                using (ProfileServiceAgents agent = new ProfileServiceAgents(MobileFabricApplication.Container.Resolve<HttpClient>()))
                {
                    // The public name ForgottenPassword maps onto the agent's LostPassword call.
                    return agent.LostPassword(email, appId);
                }
            });
        }

        /// <summary>
        /// token and notifToken are separate string parameters in this order. Swapping them at a
        /// call site still compiles but sends each value in the other's place.
        /// </summary>
        public static Task<bool> SaveTokenAndOS(string token, string notifToken, string os, int app)
        {
            return Task.Run(() =>
            {
                using (ProfileServiceAgents agent = new ProfileServiceAgents(MobileFabricApplication.Container.Resolve<HttpClient>()))
                {
                    return agent.SaveTokenAndOS(token, notifToken, os, app);
                }
            });
        }

        /// <summary>
        /// Takes no arguments, so the provider list comes entirely from the agent.
        /// </summary>
        public static Task<List<ExternalLoginModel>> GetExternalLoginProviders()
        {
            return Task.Run(() =>
            {
                using (ProfileServiceAgents agent = new ProfileServiceAgents(MobileFabricApplication.Container.Resolve<HttpClient>()))
                {
                    return agent.GetExternalLoginProviders();
                }
            });
        }

        /// <summary>
        /// The order here is phoneNumber, languageId, appId, while AskSmsTokenCode below takes
        /// appId before language. The two ints are easy to swap unnoticed between these calls.
        /// </summary>
        public static Task<bool> SendVerificationCode(string phoneNumber, int languageId, int appId)
        {
            return Task.Run(() =>
            {
                using (ProfileServiceAgents agent = new ProfileServiceAgents(MobileFabricApplication.Container.Resolve<HttpClient>()))
                {
                    return agent.SendVerificationCode(phoneNumber, languageId, appId);
                }
            });
        }

        /// <summary>
        /// token defaults to null, so the two-argument form forwards a null token to the agent.
        /// </summary>
        public static Task<bool> VerifyCode(string phoneNumber, string code, string token=null)
        {
            return Task.Run(() =>
            {
                using (ProfileServiceAgents agent = new ProfileServiceAgents(MobileFabricApplication.Container.Resolve<HttpClient>()))
                {
                    return agent.VerifyCode(phoneNumber, code, token);
                }
            });
        }

        public static Task<bool> ValidateDoubleAuthCode(DoubleAuthDTO doubleAuthDTO)
        {
            return Task.Run(() =>
            {
                using (ProfileServiceAgents agent = new ProfileServiceAgents(MobileFabricApplication.Container.Resolve<HttpClient>()))
                {
                    return agent.ValidateDoubleAuthCode(doubleAuthDTO);
                }
            });
        }

        /// <summary>
        /// Here appId comes before language, the reverse of the int order in SendVerificationCode.
        /// </summary>
        public static Task<bool> AskSmsTokenCode(string phoneNumber, int appId, int language)
        {
            return Task.Run(() =>
            {
                using (ProfileServiceAgents agent = new ProfileServiceAgents(MobileFabricApplication.Container.Resolve<HttpClient>()))
                {
                    return agent.AskSmsTokenCode(phoneNumber, appId, language);
                }
            });
        }

        /// <summary>
        /// The code and appId are forwarded with the phone number, and the returned string is the
        /// agent's result unchanged.
        /// </summary>
        public static Task<string> RetrieveSmsToken(string phoneNumber, string code, int appId)
        {
            return Task.Run(() =>
            {
                using (ProfileServiceAgents agent = new ProfileServiceAgents(MobileFabricApplication.Container.Resolve<HttpClient>()))
                {
                    return agent.RetrieveSmsToken(phoneNumber, code, appId);
                }
            });
        }

        /// <summary>
        /// The Facebook and Google checks share one shape: a single provider token goes in and the
        /// agent's string result comes out.
        /// </summary>
        public static Task<string> CheckFacebookToken(string tokenFacebook)
        {
            return Task.Run(() =>
            {
                using (ProfileServiceAgents agent = new ProfileServiceAgents(MobileFabricApplication.Container.Resolve<HttpClient>()))
                {
                    return agent.CheckFacebookToken(tokenFacebook);
                }
            });
        }

        public static Task<string> CheckGoogleToken(string tokenGoogle)
        {
            return Task.Run(() =>
            {
                using (ProfileServiceAgents agent = new ProfileServiceAgents(MobileFabricApplication.Container.Resolve<HttpClient>()))
                {
                    return agent.CheckGoogleToken(tokenGoogle);
                }
            });
        }

        public async static Task<string> GetAppleLogin(AppleUser appleUser)
        {
            // No Task.Run is used here, so the agent is created on the caller's thread. Because
            // the await sits inside the using block, the agent is disposed only after
            // GetAppleLogin's task completes.
            using (ProfileServiceAgents agent = new ProfileServiceAgents(MobileFabricApplication.Container.Resolve<HttpClient>()))
            {
                return await agent.GetAppleLogin(appleUser);
            }
        }

        /// <summary>
        /// SendMail passes a token, while SendMailAnonymous below sends the same GDPRMailingButton
        /// payload with no token.
        /// </summary>
        public static Task<bool> SendMail(GDPRMailingButton mailInfo, string token)
        {
            return Task.Run(() =>
            {
                using (ProfileServiceAgents agent = new ProfileServiceAgents(MobileFabricApplication.Container.Resolve<HttpClient>()))
                {
                    return agent.SendMail(mailInfo, token);
                }
            });
        }

        public static Task<bool> SendMailAnonymous(GDPRMailingButton mailInfo)
        {
            return Task.Run(() =>
            {
                using (ProfileServiceAgents agent = new ProfileServiceAgents(MobileFabricApplication.Container.Resolve<HttpClient>()))
                {
                    return agent.SendMailAnonymous(mailInfo);
                }
            });
        }

        /// <summary>
        /// Takes touringToken rather than the token used elsewhere in this class, and forwards it
        /// with number and origin unchanged.
        /// </summary>
        public static Task<TouringCustomerEntitlement> GetCustomerInfo(string touringToken, string number, string origin)
        {
            return Task.Run(() =>
            {
                using (ProfileServiceAgents agent = new ProfileServiceAgents(MobileFabricApplication.Container.Resolve<HttpClient>()))
                {
                    return agent.GetCustomerInfo(touringToken, number, origin);
                }
            });
        }
    }
}
