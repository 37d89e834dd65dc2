/*
 * Shows a patrol-number panel that slides in and out over the page, but only for the Bellelio
 * white label. The constructor binds the MainPageViewModel and registers the screen with
 * analytics. On iOS devices other than iPhone X, it also moves two assistance elements down by 5
 * units. When a patrol number loads, ViewModel_PatrolNumberLoaded slides the grid in or out
 * depending on ShowPatrolNumber, and an upward pan asks the view model to hide it. The
 * _animationStarted flag stops a pan or a new slide from starting while one is running.
 */
using System;
using Xamarin.Forms;
using DorveNo.Common.CustomControls;
using DorveNo.Map.ViewModels;
using DorveNo.Common.Services;
using DorveNo.Common.Enums;
using MobileFabric.Infrastructure.Interfaces;
using DorveNo.Common.Interfaces;

namespace DorveNo.Map.Views
{
	public partial class BellelioWeb : GenericPage, IView
	{
		/// <summary>
		/// Set when a slide starts and cleared only in that slide's finished callback.
		/// </summary>
		bool _animationStarted;

		public IViewModel ViewModel
		{
			get { return (IViewModel)this.BindingContext; }
			set { this.BindingContext = value; }
		}


		public BellelioWeb(MainPageViewModel viewModel) : base()
		{
			this.SetHasNavigationBar(false);
			this.ViewModel = viewModel;
			InitializeComponent();
			var googleService = DependencyService.Get<IGoogleAnalyticsService>();
			if (googleService != null)
			{
				googleService.RegisterScreen("BellelioWeb", typeof(BellelioWeb).AssemblyQualifiedName);
			}


			
			if (Device.OS == TargetPlatform.iOS && !DependencyService.Get<DorveNo.Common.Services.IDisplay>().isIPhoneX)
			{
				this.AskAssistanceLbl.TranslationY = 5;
				this.AskAssistanceAct.TranslationY = 5;
			}
		}

		protected override bool OnBackButtonPressed()
		{
			(ViewModel as MainPageViewModel).BackExecute();
			// Returning true consumes the hardware back press, so only BackExecute decides what
			// happens next.
			return true;
		}

		public void SliderTapped(object sender, PanUpdatedEventArgs e)
		{
			if (_animationStarted || !(ViewModel as MainPageViewModel).ShowPatrolNumber)
			{
				return;
			}
			switch (e.StatusType)
			{
				case GestureStatus.Running:
					// A negative TotalY means the finger has moved up from where the pan began.
					if (e.TotalY < 0)
					{
						(ViewModel as MainPageViewModel).HidePatrolNumber();
					}
					break;
			}
		}

		void ViewModel_PatrolNumberLoaded(object sender, EventArgs e)
		{
			// The slide applies only to the Bellelio white label.
			if ((ViewModel.ShellViewModel as IWhiteLabelSettings).WhiteLabelIdentifier != WhiteLabelIdentifiers.Bellelio)
			{
				return;
			}

			if (!_animationStarted)
			{
				_animationStarted = true;
				if (!(ViewModel as MainPageViewModel).ShowPatrolNumber)
				{
					// Fade in
					_patrolNumberGrid.IsVisible = true;
					// Slides the grid from its current offset to 0 over 750 ms at 16 ms frames.
					// ShowPatrolNumber becomes true only once the slide has finished.
					var storyboard = new Animation(d =>
					{
						_patrolNumberGrid.TranslationY = d;
					}, _patrolNumberGrid.TranslationY, 0, Easing.CubicInOut);
					Device.BeginInvokeOnMainThread(() =>
					{
						storyboard.Commit(_patrolNumberGrid, "FadeIn", 16, 750, null, (action, b) =>
						{

							(ViewModel as MainPageViewModel).ShowPatrolNumber = true;
							_animationStarted = false;
						});
					});
				}
				else
				{
					// Fade out
					var storyboard = new Animation(d =>
					{
						_patrolNumberGrid.TranslationY = d;
					}, 0, -100+4, Easing.CubicInOut);
					// Slides the grid up to -96 over 500 ms, then marks the number as hidden and
					// makes the grid invisible.
					Device.BeginInvokeOnMainThread(() =>
					{
						storyboard.Commit(_patrolNumberGrid, "FadeOut", 16, 500, null, (action, b) =>
						{
							_animationStarted = false;
							(ViewModel as MainPageViewModel).ShowPatrolNumber = false;
							_patrolNumberGrid.IsVisible = false;

						});
					});
				}
			}
		}
	}
}
