/*
 * Builds the sign-up/login screen, first tuning its layout once from the screen size, the platform
 * and the white-label settings, then swapping between a register panel and a login panel with
 * animations. The view model drives each swap by raising SwitchLoginRequested with a boxed bool as
 * sender, and a flag drops requests that arrive while an animation is still running. While the
 * login panel is shown, the back button goes to the view model. When the page disappears, the view
 * model's ItsMe handler is removed from the shell's deep-linking event.
 */
using MobileFabric.Infrastructure.Interfaces;
using MobileFabric.UI.CustomControls;
using System;
using DorveNo.Onboarding.ViewModels;
using MobileFabric.UI.Services;
using Xamarin.Forms;
using DorveNo.Common.Constants;
using DorveNo.Common.Services;
using DorveNo.Common.Interfaces;
using DorveNo.Common.Enums;

namespace DorveNo.Onboarding.Views
{
    public partial class Login : ContentPageExtended, IView
    {
        /// <summary>
        /// True from the start of a panel swap until its finish callback runs; requests that arrive
        /// in between are dropped, not queued.
        /// </summary>
        bool _animationStarted = false;

        /// <summary>
        /// Slide-in target for the login panel; nothing here assigns it, so it stays 0 and the
        /// panel slides from its current offset back to 0.
        /// </summary>
        int translatationLoginPanel;
        int translatationItsMePanel;
        int translatationLogo;

        /// <summary>
        /// The view model is the BindingContext itself, and the LoginViewModel casts below rely on
        /// the constructor's object staying bound.
        /// </summary>
        public IViewModel ViewModel { get => (IViewModel)BindingContext; set => BindingContext = value; }
        public IScreenSizeService ScreenSizeService { get; set; }

        public Login(LoginViewModel viewModel)
        {
            DependencyService.Get<IGoogleAnalyticsService>().RegisterScreen("SignUp", typeof(Login).AssemblyQualifiedName);
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();

            ViewModel = viewModel;

            ScreenSizeService = DependencyService.Get<IScreenSizeService>();
            // The size is read once; every breakpoint below compares against this one value.
            Size size = ScreenSizeService.GetScreenSize();

            // Defaults that later branches overwrite; those branches run in order, so the last
            // match wins for each property.
            temporizer.HeightRequest = 20;
            WithoutSignupGrid.HeightRequest = 44;
            // ShellViewModel must implement IWhiteLabelSettings with the explore button colour
            // set, because the as-cast result is dereferenced directly.
            WithoutSignupGrid.BackgroundColor = Color.FromHex((viewModel.ShellViewModel as IWhiteLabelSettings).WhiteLabelSettings.login.exploreButton.backgroundColor);

            if (Device.OS == TargetPlatform.iOS)
            {
                // Either the display flag or a height of exactly 812 selects the taller layout: 32
                // top padding, a 64-high explore grid and no spacer.
                if (DependencyService.Get<IDisplay>().isIPhoneX || size.Height == 812)
                {
                    BackgroundColor = BackgroundColor;
                    Padding = new Thickness(0, 32, 0, 0);
                    WithoutSignupGrid.Padding = new Thickness(0, 20, 0, 20);
                    WithoutSignupLabel.TranslationY = -5;
                    temporizer.HeightRequest = 0;
                    WithoutSignupGrid.HeightRequest = 64;
                }
            }

            // This is an exact match, so a height of 668 leaves the logo offset at 0.
            if (size.Height == 667)
            {
                translatationLogo = -30;
            }

            // This runs after the iOS block, so on a narrow iPhone the uniform padding of 5
            // replaces the 0,20,0,20 padding set there.
            if (size.Width <= 385)
            {
                WithoutSignupGrid.Padding = new Thickness(5);
                WithoutSignupLabel.FontSize = 15;
            }

            // A width equal to the constant counts as small; the compact layout also hides Sign in
            // with Apple on iOS.
            if (size.Width <= ModuleConstants.SmallDeviceWidth)
            {
                RegisterBtnGrid.Padding = new Thickness(10, 0, 10, 0);
                LoginBtnGrid.Padding = new Thickness(10, 0, 10, 0);

                temporizer.HeightRequest = 0;

                MediaButtons.Padding = new Thickness(0);

                WithoutSignupGrid.TranslationY = -60;

                StackMultiChoice.HeightRequest = 250;

                SpaceGrid.HeightRequest = 0;
                SignInAppleButton.IsVisible = false;
            }

            if (Device.OS != TargetPlatform.iOS)
            {
                googleBtn.IsVisible = false;
                SignInAppleButton.IsVisible = false;
            }

            IWhiteLabelSettings settings = viewModel.ShellViewModel as IWhiteLabelSettings;
            // If settings is null or the identifier is not the core product, the else branch runs
            // and the login button frame turns white.
            if (settings != null && settings.WhiteLabelIdentifier == WhiteLabelIdentifiers.CoreProduct)
            {
                oruseTxt.IsVisible = false;
            }
            else
            {
                LoginBtnFrame.BackgroundColor = Color.White;
            }

            viewModel.SwitchLoginRequested += ViewModel_SwitchLoginRequested;
        }

        void ViewModel_SwitchLoginRequested(object sender, EventArgs e)
        {
            // True brings the register panel back and false shows the login panel; a sender that
            // is not a bool throws InvalidCastException.
            bool goBack = (bool)sender;

            if (!_animationStarted)
            {
                _animationStarted = true;
                if (!goBack)
                {
                    // The login panel is made visible and hit-testable before it fades in; the
                    // register panel is only disabled in the finish callback.
                    LoginPanel.InputTransparent = false;
                    LoginPanel.IsVisible = true;

                    Animation storyboard = new Animation();
                    Animation fadeAnimation = new Animation(d =>
                    {
                        RegisterPanel.Opacity = d;
                    }, 1.0, 0.0, Easing.CubicIn);
                    Animation fadeAnimationIn = new Animation(d =>
                    {
                        LoginPanel.Opacity = d;
                    }, 0.0, 1.0, Easing.CubicOut);
                    Animation slideIn = new Animation(d =>
                    {
                        LoginPanel.TranslationY = d;
                    }, LoginPanel.TranslationY, translatationLoginPanel, Easing.CubicOut);
                    // Over the 500 ms commit, the register panel fades out during 0–250 ms,
                    // nothing changes during 250–300 ms, and the login panel fades in during
                    // 300–500 ms (0.6 × 500), while the slide runs the whole time.
                    storyboard.Add(0, 0.5, fadeAnimation);
                    storyboard.Add(0.6, 1, fadeAnimationIn);
                    storyboard.Add(0, 1, slideIn);

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // The animation is owned by RegisterPanel under the name "FadeIn", with 16
                        // ms frames and a 500 ms length.
                        storyboard.Commit(RegisterPanel, "FadeIn", 16, 500, null, async (action, b) =>
                        {
                            ((LoginViewModel)ViewModel).IsEmailVisible = true;
                            RegisterPanel.InputTransparent = true;
                            RegisterPanel.IsVisible = false;
                            // The guard is released before the credential check is awaited, so a
                            // new swap can start while that check is still pending.
                            _animationStarted = false;
                            if (await ((LoginViewModel)ViewModel).CheckIfCredentialsExist())
                            {
                                // The biometric prompt appears only if stored credentials exist
                                // and either field is still empty.
                                if (string.IsNullOrEmpty(LoginEntry.Text) || string.IsNullOrEmpty(PasswordEntry.Text))
                                    ((LoginViewModel)ViewModel).AskForBiometric();
                            }
                        });
                    });
                }
                else
                {
                    RegisterPanel.InputTransparent = false;
                    RegisterPanel.IsVisible = true;

                    Animation storyboard = new Animation();
                    Animation fadeAnimation = new Animation(d =>
                    {
                        RegisterPanel.Opacity = d;
                    }, 0.0, 1.0, Easing.CubicOut);
                    Animation fadeAnimationIn = new Animation(d =>
                    {
                        LoginPanel.Opacity = d;
                    }, 1.0, 0.0, Easing.CubicIn);
                    Animation slideIn = new Animation(d =>
                    {
                        // The slide starts at 0, not the panel's current offset, and moves it 1080
                        // units down while it fades.
                        LoginPanel.TranslationY = d;
                    }, 0, 1080, Easing.CubicIn);
                    // The register panel fades in during the second half (250–500 ms), while the
                    // login panel fades out over the full 500 ms.
                    storyboard.Add(0.5, 1, fadeAnimation);
                    storyboard.Add(0, 1, fadeAnimationIn);
                    storyboard.Add(0, 1, slideIn);

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        storyboard.Commit(RegisterPanel, "FadeOut", 16, 500, null, (action, b) =>
                        {
                            ((LoginViewModel)ViewModel).IsEmailVisible = false;
                            ((LoginViewModel)ViewModel).IsItsMeCase3 = false;
                            LoginPanel.InputTransparent = true;
                            LoginPanel.IsVisible = false;
                            _animationStarted = false;
                        });
                    });
                }
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // While the login panel is shown, the back press is consumed and passed to BackExecute
            // instead of leaving the page.
            if (LoginPanel.IsVisible)
            {
                ((LoginViewModel)ViewModel).BackExecute();
                return true;
            }
            else
            {
                return base.OnBackButtonPressed();
            }
        }

        protected override void OnDisappearing()
        {
            // The view model's ShellViewModel must implement IDeepLinking, since the as-cast
            // result is used directly to unsubscribe.
            base.OnDisappearing();

            (((LoginViewModel)ViewModel).ShellViewModel as IDeepLinking).ItsMeEvent -= ((LoginViewModel)ViewModel).HandleItsmeExecute;
        }
    }
}
