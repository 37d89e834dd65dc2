/*
 * Runs an external sign-in inside a web view and completes the login from the returned token. Each
 * navigation URL is scanned for an access_token parameter, and the profile service is asked
 * whether that token's account is registered. An unregistered account is registered first, and its
 * new token is used from then on. LoadProfile then fetches the profile. For a registered account
 * it merges saved phones, stores the token, login flags and user in the shell view model, sends
 * any saved push token, and navigates home. For a new account it hands the profile to the view
 * model's registration flow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using DorveNo.DataTransferObjects.DTO;
using DorveNo.Onboarding.ViewModels;
using DorveNo.Operations.Profile;
using MobileFabric.Infrastructure.Interfaces;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DorveNo.Common.Services;
using DorveNo.Common.Classes;

namespace DorveNo.Onboarding.Views
{
    [XamlCompilation(XamlCompilationOptions.Skip)]
    public partial class ExternalLogin : ContentPage, IView
    {
        public IViewModel ViewModel
        {
            get { return (IViewModel)BindingContext; }
            set
            {
                BindingContext = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExternalLogin"/> class.
        /// </summary>
        /// <param name="viewModel">View Model.</param>
        public ExternalLogin(ExternalLoginViewModel viewModel)
        {
            InitializeComponent();
            ViewModel = viewModel;

            NavigationPage.SetHasNavigationBar(this, false);
            if (Device.OS == TargetPlatform.iOS)
            {
                if (DependencyService.Get<IDisplay>().isIPhoneX)
                {
                    BackgroundColor = this.BackgroundColor;
                    this.Padding = new Thickness(0, 32, 0, 0);
                }
            }

            DependencyService.Get<IGoogleAnalyticsService>().RegisterScreen(this.GetType().Name, typeof(ExternalLogin).AssemblyQualifiedName);

            // Every navigation, including redirects, goes through ParseUrl, and the navigation
            // itself is never cancelled.
            webBrowser.Navigating += webBrowser_Navigating;
        }

        private void webBrowser_Navigating(object sender, WebNavigatingEventArgs e)
        {
            ParseUrl(e.Url);
        }

        async void ParseUrl(string url)
        {
            // Example: for a URL ending in "#access_token=abc&expires_in=60", the start index
            // points at the key and the end index at the following "&", so the token is "abc".
            // With no "&" after the key, the token runs to the end of the URL.
            var access_token_index = url.IndexOf("access_token=", StringComparison.Ordinal);
            if (access_token_index > -1)
            {
                var access_token_end_index = url.IndexOf("&", access_token_index, StringComparison.Ordinal);
                if (access_token_end_index < 0)
                {
                    access_token_end_index = url.Length;
                }
                var aux = url.Substring(access_token_index, access_token_end_index - access_token_index);
                var access_token = aux.Substring("access_token=".Length);

                if (access_token != null)
                {
                    try
                    {
                        bool isRegistered = await ProfileOperations.IsRegistered(access_token);
                        // After registration, LoadProfile runs with the token from the
                        // registration response and isRegistered set to false, so it ends in the
                        // registration flow.
                        if (isRegistered == false)
                        {
                            var auxProfile = await ProfileOperations.RegisterExternal(access_token);
                            // LoadProfile is async void and is not awaited, so its failures are
                            // handled by its own catch, not the one below.
                            LoadProfile(auxProfile.Access_token, false);
                            return;
                        }
                        else
                        {
                            LoadProfile(access_token, isRegistered);
                        }
                    }
                    catch (Exception)
                    {
                        // A failure in the registration check or the registration call shows a
                        // translated warning with an Ok button.
                        await ViewModel.ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Warning"), TranslatorManager.GetTranslation("ErrorTryAgain"), "Ok");
                    }
                }
            }
        }

        private async void LoadProfile(string token, bool isRegistered)
        {
            try
            {
                DorveNo.DataTransferObjects.DTO.LorreVikProfile profile = await ProfileOperations.GetProfile(token);

                // Only a registered account with a returned profile is stored as the logged-in
                // user; for a new account, neither the token nor the user is stored here.
                if (isRegistered == true && profile != null)
                {
                    var lastLoggedProfile = await ViewModel.ShellViewModel.LoadPersistentPropertyAsync("LorreVikProfile", (DorveNo.DataTransferObjects.DTO.LorreVikProfile)null);
                    // If the last saved profile has the same email and at least one phone, its
                    // phones replace the fetched ones. Otherwise the first fetched phone is marked
                    // unverified, or an empty list is set when no phones came back.
                    if (lastLoggedProfile != null && lastLoggedProfile.Email == profile.Email && lastLoggedProfile.Phones != null && lastLoggedProfile.Phones.Count > 0)
                    {
                        // the profile is the same logged previously
                        profile.Phones = lastLoggedProfile.Phones ?? new List<PhoneNumber>();
                    }
                    else if (profile.Phones != null && profile.Phones.Count > 0)
                    {
                        profile.Phones.FirstOrDefault().isVerified = 0;
                    }
                    else
                    {
                        profile.Phones = new List<PhoneNumber>();
                    }

                    isRegistered = true;
                    ViewModel.ShellViewModel.SetUserToken(token, true);
                    ViewModel.ShellViewModel.SetApplicationProperty("IsLoggedIn", true);
                    ViewModel.ShellViewModel.SetApplicationProperty("UpdateProfile", true);

                    // Stored vehicles are wrapped into Vehicle objects for VehiclesList, and a
                    // null list yields an empty one.
                    var auxVehicles = profile?.Vehicles ?? new List<VehicleToStore>();
                    var vehicles = new List<Vehicle>();
                    foreach (var vehicle in auxVehicles)
                    {
                        vehicles.Add(new Vehicle(vehicle));
                    }
                    profile.VehiclesList = vehicles;
                    profile.IsFacebook = true;

                    ViewModel.ShellViewModel.SetUser(profile);
                }

                var platform = Device.OS.ToString();
                // The push token is sent for both new and registered accounts whenever one is
                // saved under key_NotificationToken.
                if (ViewModel.ShellViewModel.LoadPersistentProperty<string>("key_NotificationToken") != null)
                {
                    var deviceId = ViewModel.ShellViewModel.LoadPersistentProperty<string>("key_NotificationToken");
                    await ProfileOperations.SaveTokenAndOS(token, deviceId, platform, ViewModel.ShellViewModel.GetApplicationIdentifier());
                }

                if (isRegistered == true)
                {
					ViewModel.ShellViewModel.NavigateToHome();
				}
				else
				{
                    (ViewModel as ExternalLoginViewModel).RedirectToRegister(profile, token);
                }
            }
            catch (Exception)
            {
                await ViewModel.ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Warning"), TranslatorManager.GetTranslation("ErrorTryAgain"), "Ok");
            }
        }
    }
}
