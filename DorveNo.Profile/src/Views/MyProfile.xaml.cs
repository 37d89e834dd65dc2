/*
 * Profile page that registers itself with the analytics service and binds to MyProfileViewModel.
 * It toggles a language popup with animations when the view model raises
 * ShowLanguagePopUpExecuted. ShowLanguages records whether the popup is open and is updated only
 * when an animation finishes, so it decides the direction of the next toggle. _animationStarted
 * blocks a new toggle while one is still running.
 */
using System;
using MobileFabric.Infrastructure.Interfaces;
using DorveNo.Common.CustomControls;
using DorveNo.Common.Services;
using DorveNo.Profile.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveNo.Profile.Views
{
    public partial class MyProfile : GenericPage, IView
    {
        /// <summary>
        /// Set when a toggle begins and cleared in the finish callback, so events that arrive
        /// mid-animation are ignored rather than queued.
        /// </summary>
        private bool _animationStarted = false;

        public IViewModel ViewModel
        {
            get { return (IViewModel)BindingContext; }
            set { BindingContext = value; }
        }

        public MyProfile(MyProfileViewModel viewModel)
        {
            NavigationPage.SetHasNavigationBar(this, false);
            DependencyService.Get<IGoogleAnalyticsService>().RegisterScreen("Profile", typeof(MyProfile).AssemblyQualifiedName);
            InitializeComponent();
            this.ViewModel = viewModel;
            viewModel.ShowLanguagePopUpExecuted += ViewModel_ShowLanguagePopUpExecuted;


            // When the password section is hidden, GridPD and ButtonPD are moved down 9 units.
            if (!viewModel.ShowPassword)
            {
                GridPD.TranslationY = 9;
                ButtonPD.TranslationY = 9;
            }
        }

        /// <summary>
        /// Opens the popup if ShowLanguages is false and closes it otherwise.
        /// </summary>
        private void ViewModel_ShowLanguagePopUpExecuted(object sender, EventArgs e)
        {
            if (!_animationStarted)
            {
                _animationStarted = true;
                if (!(ViewModel as MyProfileViewModel).ShowLanguages)
                {
                    // Made visible before the animation starts so the slide-in can be seen.
                    popupGrid.IsVisible = true;

                    var storyboard = new Animation();
                    // Dims mainGrid from its current opacity to 0.6 while the popup slides from
                    // its current offset to TranslationY 0. Both use cubic-out easing.
                    var overLayerAnimation = new Animation(
                        (d) => mainGrid.Opacity = d,
                        mainGrid.Opacity,
                        0.6, easing: Easing.CubicOut);

                    var innerLayerAnimation = new Animation(
                        (d) => ChangeLanguagePopup.TranslationY = d,
                        ChangeLanguagePopup.TranslationY,
                        0,
                        easing: Easing.CubicOut);

                    storyboard.Add(0, 1, overLayerAnimation);
                    storyboard.Add(0, 1, innerLayerAnimation);

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Ticks every 16 ms for 500 ms with linear outer easing, while each child
                        // keeps its own easing. The repeat callback returns false, so the
                        // animation runs once.
                        storyboard.Commit(ChangeLanguagePopup, "FadeIn", 16, 500, Easing.Linear, (action, b) =>
                        {
                            (ViewModel as MyProfileViewModel).ShowLanguages = true;
                            _animationStarted = false;
                        }, () => false);
                    });
                }
                else
                {
                    var storyboard = new Animation();

                    // Closing fades mainGrid to 0 and slides the popup down to TranslationY 1080
                    // with cubic-in easing. popupGrid is hidden only in the finish callback, after
                    // the slide completes.
                    var overLayerAnimation = new Animation(
                        (d) => mainGrid.Opacity = d,
                        mainGrid.Opacity,
                        0,
                        easing: Easing.CubicIn);
                    var innerLayerAnimation = new Animation(
                         (d) => ChangeLanguagePopup.TranslationY = d,
                         ChangeLanguagePopup.TranslationY,
                         1080,
                         easing: Easing.CubicIn);

                    storyboard.Add(0, 1, overLayerAnimation);
                    storyboard.Add(0, 1, innerLayerAnimation);

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        storyboard.Commit(ChangeLanguagePopup, "FadeOut", 16, 500, Easing.Linear, (action, b) =>
                        {
                            _animationStarted = false;
                            (ViewModel as MyProfileViewModel).ShowLanguages = false;
                            popupGrid.IsVisible = false;
                        }, () => false);
                    });
                }
            }
        }
    }
}
