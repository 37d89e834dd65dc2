/*
 * Shows the sent confirmation for the deaf-mute flow. Each BounceExecuted event from the view
 * model bounces the arrow image, and the back button first runs the view model's CancelExecute.
 */
using FFImageLoading.Forms;
using DorveNo.Assistance.ViewModels;
using DorveNo.Common.CustomControls;
using DorveNo.Common.Services;
using MobileFabric.Infrastructure.Interfaces;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveNo.Assistance.Views
{
    public partial class DeafMuteConfirmedSend : GenericPage, IView
    {
        /// <summary>
        /// Set while a bounce is running, so BounceExecuted events that arrive in that time are
        /// ignored instead of starting overlapping animations.
        /// </summary>
        bool _animationStarted;
        public DeafMuteConfirmedSend(DeafMuteConfirmedSendViewModel viewModel)
        {
            NavigationPage.SetHasNavigationBar(this, false);

            DependencyService.Get<IGoogleAnalyticsService>().RegisterScreen("ValidationDeafMute", typeof(DeafMuteConfirmedSend).AssemblyQualifiedName);

            InitializeComponent();
            this.ViewModel = viewModel;

            viewModel.BounceExecuted +=  ViewModel_BounceExecuted;
        }

        public IViewModel ViewModel
        {
            get { return (IViewModel)BindingContext; }
            set { BindingContext = value; }
        }

        void ViewModel_BounceExecuted(object sender, EventArgs e)
        {
            if (!_animationStarted)
            {
                _animationStarted = true;
                Animation storyboard = new Animation();

                var upAnimation = new Animation(d => arrow.TranslationY = d, start: 30, end: 0, easing: Easing.CubicOut);

                var downAnimation = new Animation(d => arrow.TranslationY = d, start: 0, end: 30, easing: Easing.BounceOut);

                // With length 1000 ms, the arrow rises from 30 to 0 over the first 500 ms and
                // falls back to 30 with a bounce over the last 500 ms; rate 16 is the milliseconds
                // between frames.
                storyboard.Add(0, 0.5, upAnimation);
                storyboard.Add(0.5, 1, downAnimation);

                // The event may come from a background thread, and Commit must run on the UI
                // thread.
                Device.BeginInvokeOnMainThread(() => {
                    storyboard.Commit(arrow, "Bounce", rate: 16, length: 1000, finished: (action, b) =>
                    {
                        // Cleared only when the animation finishes, which allows the next bounce.
                        _animationStarted = false;
                    });

                });
            }
        }

        protected override bool OnBackButtonPressed()
        {
            (ViewModel as DeafMuteConfirmedSendViewModel).CancelExecute();
            // Returning false lets the platform carry out its normal back navigation after the
            // cancel.
            return false;
        }
    }
}
