/*
 * Acts as the app's shell view model: it loads white-label settings at startup and on every
 * resume, picks the root page, and clears session data on logout. The constructor starts
 * LoadWhiteLabelResources without awaiting it. That method may fetch and store new settings. Its
 * finally block then reloads settings from the resources manager, derives the icons, and either
 * raises ResourcesReady or replaces the root page. Login state, the user profile and notification
 * history are kept in two stores at once: in-memory application properties and persistent
 * properties.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using Xamarin.Forms;
using MobileFabric.Infrastructure.Interfaces;
using MobileFabric.Infrastructure.Classes;
using Microsoft.Practices.Unity;
using System.Linq;
using System.Reflection;
using MobileFabric.Communication.Interfaces;
using DorveNo.DataTransferObjects.DTO;
using DorveNo.Common.Converters;
using DorveNo.Onboarding;
using DorveNo.Views;
using MobileFabric.Communication;
using MobileFabric.Communication.Classes;
using DorveNo.Common.Services;
using DorveNo.Services;
using DorveNo.Common.Managers;
using DorveNo.Common.Enums;
using DorveNo.Common.Classes;
using DorveNo.Common.Interfaces;
using DorveNo.Operations.WhiteLabel;
using DorveNo.Common.Classes.Wizard;
using DorveNo.Operations.Notifications;

namespace DorveNo.ViewModels
{
	/// <summary>
	/// One object serves as the shell, the white-label settings source, the notification history
	/// provider and the deep-linking target.
	/// </summary>
	public class MyShellViewModel : ShellViewModel, IWhiteLabelSettings,
		INotificationHistory, IDeepLinking
	{
		WhiteLabelResourcesManager _whiteLabelResourcesManager;
		WhiteLabelIdentifiers _whiteLabelIdentifier;
		bool _areResourcesReady;
		WhiteLabelSettings _whiteLabelSettings;

		string _title = "Home";
		ImageSource _notificationIcon;
		ImageSource _synevelIcon;

		public event EventHandler ResourcesReady;
		public event EventHandler BioMetricAnalyseDone;
		public event EventHandler ItsMeEvent;

		public WhiteLabelIdentifiers WhiteLabelIdentifier
		{
			get { return _whiteLabelIdentifier; }
			set { SetField(ref _whiteLabelIdentifier, value); }
		}

		public string Title
		{
			get { return _title; }
			set { SetField(ref _title, value); }
		}

		public bool AreResourcesReady
		{
			get { return _areResourcesReady; }
			set { SetField(ref _areResourcesReady, value); }
		}

		public RefreshDataViewModel RefreshDataViewModel { get; set; }

        public WhiteLabelSettings WhiteLabelSettings
		{ 
			get { return _whiteLabelSettings; }
			set { SetField(ref _whiteLabelSettings, value); }
		}

		public ImageSource NotificationIcon
		{
			get { return _notificationIcon; }
			set { SetField(ref _notificationIcon, value); }
		}

		public ImageSource SynevelIcon
		{
			get { return _synevelIcon; }
			set { SetField(ref _synevelIcon, value); }
		}

		/// <summary>
		/// Order matters here. The manager gets a reference back to this view model first. Any
		/// settings it already holds are exposed at once, so bindings have values before the
		/// asynchronous load finishes.
		/// </summary>
		public MyShellViewModel(IUnityContainer container, ModulesManager modulesManager, PagesManager pagesManager, ThemesManager themesManager, 
								WhiteLabelResourcesManager whiteLabelResourcesManager, WhiteLabelIdentifiers whiteLabelIdentifier) :
						base(container, modulesManager, pagesManager, themesManager)
		{
			_whiteLabelResourcesManager = whiteLabelResourcesManager;
			_whiteLabelResourcesManager.SetShellViewModel(this);
			AllowNavigatingToSameAsCurrentPage = true;

			WhiteLabelIdentifier = whiteLabelIdentifier;

			if (_whiteLabelResourcesManager._elements != null)
			{
				WhiteLabelSettings = _whiteLabelResourcesManager._elements;
			}

			// RefreshDataViewModel is only created when the application identifier is 1, so
			// LoadTravelAppContent relies on this branch having run.
			if (GetApplicationIdentifier() == 1)
				RefreshDataViewModel = new RefreshDataViewModel(container, this, new HozintManager(this));
			
			// This call is async void, so the constructor returns before resources are checked.
			// ResourcesReady signals completion on this first load.
			LoadWhiteLabelResources(false);

			((MobileFabricApplication)Application.Current).Resumed += MyShellViewModel_Resumed;
		}

		/// <summary>
		/// Each resume re-checks resources with fromOnResume set. An update found then shows the
		/// loading page and, afterwards, navigates home or to onboarding.
		/// </summary>
		void MyShellViewModel_Resumed (object sender, EventArgs e)
		{
			LoadWhiteLabelResources(true);
		}

        /// <summary>
        /// The two flags choose the path. fromOnResume swaps in a loading page and decides the
        /// final navigation. forceMustUpdate makes the download happen even when the server reports
        /// no update is needed.
        /// </summary>
        async void LoadWhiteLabelResources(bool fromOnResume, bool forceMustUpdate = false)
		{
			bool mustUpdate = false;

			try
			{
				// When the "Skin" property is set, the method returns here, and the finally block
				// also skips its work. Skin settings supplied through ChangeSkin are therefore
				// never overwritten.
				if (GetApplicationProperty("Skin") != null)
					return;

				if (ConnectivityService.IsConnected() == true)
				{
					var versionNumber = DependencyService.Get<IPlatformSpecificUtils>().GetVersionNumber();
					// The key includes the app version so each version tracks its own update time.
					// For example, version "2.3.1" gives "WhiteLabelLastUpdateKey2_3_1".
					var lastupdateKey = "WhiteLabelLastUpdateKey" + versionNumber.Replace(".", "_");

					// Memory is checked before disk. If neither holds a value, new DateTime()
					// (DateTime.MinValue) is sent as the last-update time.
					DateTime? lastUpdate = GetApplicationProperty(lastupdateKey) as DateTime?;

					if (lastUpdate == null)
					{
						lastUpdate = await LoadPersistentPropertyAsync<DateTime?>(lastupdateKey);
						if (lastUpdate == null)
							lastUpdate = new DateTime();
					}

					mustUpdate = await WhiteLabelOperations.MustUpdateResourcesAsync((int)WhiteLabelIdentifier, lastUpdate.Value, versionNumber);
					if (!mustUpdate && forceMustUpdate)
					{
						mustUpdate = true;
					}

					if (mustUpdate)
					{
						if (fromOnResume)
						{							
							// On resume, a loading page becomes the root while new settings
							// download. The finally block later navigates away from it.
							SetRootPage(typeof(LoadingResources), true);
						}

						var settings = await WhiteLabelOperations.GetResourcesAsync((int)WhiteLabelIdentifier, versionNumber);
						if (settings != null)
						{
							await _whiteLabelResourcesManager.UpdateElements(settings, WhiteLabelIdentifier.ToString());

							// The timestamp is stored only after UpdateElements succeeds, and in
							// both memory and disk. A failed download therefore leaves the old
							// time in place, and the next check asks again.
							lastUpdate = DateTime.UtcNow;

							SetApplicationProperty(lastupdateKey, lastUpdate);
							await SavePersistentPropertyAsync(lastupdateKey, lastUpdate);

							// The wizard is fetched only when the assistance option is on and a
							// wizard name is present. It is stored under "WizardAssistKey".
							if (settings.global.options.assistanceWizard)
							{
								if (!string.IsNullOrEmpty(settings.global.application.wizard))
								{
									var wizardRoot = await WhiteLabelOperations.GetWizardAsync(settings.global.application.wizard);
									await SavePersistentPropertyAsync("WizardAssistKey", wizardRoot);
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{

			}
			finally
			{
				// This block runs whether the update succeeded, was skipped or threw. The UI is
				// always rebuilt from whatever settings the manager holds.
				if (GetApplicationProperty("Skin") == null)
				{
					WhiteLabelSettings = await _whiteLabelResourcesManager.GetElements(WhiteLabelIdentifier.ToString());

					if (WhiteLabelSettings != null)
					{
						var imageConverter = new WhiteLabelImageToImageSourceConverter();
						NotificationIcon = imageConverter.Convert(WhiteLabelSettings.global.menuBar.notificationButton.icon, null, null, null) as ImageSource;
						SynevelIcon = imageConverter.Convert(WhiteLabelSettings.global.synevelLogo, null, null, null) as ImageSource;

						// When the settings mark the app as inactive, the onboarding module's
						// "FourthStartPage" setting becomes the root page. AreResourcesReady then
						// stays unchanged.
						if (WhiteLabelSettings.global.options.appActive == false)
						{
							var onboardingModule = ModulesManager.ModulesInfo.FirstOrDefault(x => x.ModuleType.FullName == "DorveNo.Onboarding.Module");
							if (onboardingModule != null)
							{
								var module = ModulesManager.InstanciateAppModule(onboardingModule);
								var type = module.Settings["FourthStartPage"] as Type;

								SetRootPage(type, true);
							}
						}
						else
						{
							AreResourcesReady = true;
							// ResourcesReady is raised only on the first load. A resume navigates
							// only when an update actually happened, to replace the loading page
							// set earlier.
							if (!fromOnResume)
							{
								if (ResourcesReady != null)
								{
									ResourcesReady(this, null);
								}
							}
							else if (mustUpdate)
							{
								// A non-empty user token sends the user home. Otherwise the
								// onboarding module's start page becomes the root.
								if (!string.IsNullOrEmpty(GetUserToken(true)))
								{
									NavigateToHome();
								}
								else
								{
									var onboardingModule = Container.Resolve(typeof(Onboarding.Module)) as IAppModule;
									MobileFabricApplication.ShellViewModel.SetRootPage(onboardingModule.StartPage, true);
								}
							}
						}
					}
					else
					{
						// With no cached settings, the load is retried once with a forced update.
						// If that attempt still finds nothing, no further retry happens until the
						// next resume.
						if (!forceMustUpdate)
							LoadWhiteLabelResources(false, true);
					}
				}
			}
		}

        /// <summary>
        /// Sets the settings directly, without the download path, and rebuilds the home page so the
        /// new look takes effect.
        /// </summary>
        public void ChangeSkin(WhiteLabelSettings whiteLabelSettings)
		{
			WhiteLabelSettings = whiteLabelSettings;
			NavigateToHome();
		}

		/// <summary>
		/// Runs the content load on a thread-pool thread. The returned task completes when
		/// LoadAppContent returns.
		/// </summary>
		public Task LoadTravelAppContent(bool callWebServices, bool loadReports)
		{
			return Task.Run(() =>
			{
				RefreshDataViewModel.LoadAppContent(callWebServices, loadReports);
			});
		}

        public async override void NavigateToHome()
		{
			NavigationParameters navigationParameters = new NavigationParameters();
			// A new, empty NavigationParameters instance is registered each time. Pages resolved
			// afterwards therefore get no parameters left over from earlier navigation.
			Container.RegisterInstance(navigationParameters);

			Page newPage;
			// With an existing stack, the new MasterDetail is placed under the current root and
			// the stack is popped, leaving it as the only page. Without a stack, a new
			// NavigationPage becomes the root.
			if (PagesManager.NavigationPage != null && PagesManager.NavigationPage.Navigation.NavigationStack.Count > 0)
			{
				PagesManager.NavigationPage.BarBackgroundColor = Color.FromHex("#014ea4");
				try
				{
					SetIsBusy(true);

					newPage = null;

					// On iOS and Windows the page is resolved on the calling thread. On other
					// platforms it is resolved inside Task.Run and awaited.
					if (Device.OS == TargetPlatform.iOS || Device.OS == TargetPlatform.Windows)
					{
						newPage  =	Container.Resolve<MasterDetail>();
					}
					else
					{
						await Task.Run(new Action(delegate
							{
								newPage = Container.Resolve<MasterDetail>();
							}));
					}

					if (Device.OS == TargetPlatform.Windows)
					{
						// On Windows, a blank page is inserted as the root and the stack is popped
						// down to it. The new page is then pushed on top and the blank page
						// removed, so the new page ends up alone at index 0.
						Page temporaryRootPage = new Page();
						PagesManager.NavigationPage.Navigation.InsertPageBefore(temporaryRootPage, PagesManager.NavigationPage.Navigation.NavigationStack[0]);

						await PagesManager.NavigationPage.Navigation.PopToRootAsync();									

						await PagesManager.NavigationPage.Navigation.PushAsync(newPage);

						PagesManager.NavigationPage.Navigation.RemovePage(temporaryRootPage);
						PagesManager.CurrentPage = PagesManager.NavigationPage.Navigation.NavigationStack[0];
					}
					else
					{
						PagesManager.NavigationPage.Navigation.InsertPageBefore(newPage, PagesManager.NavigationPage.Navigation.NavigationStack[0]);
						await PagesManager.NavigationPage.Navigation.PopToRootAsync();
						PagesManager.CurrentPage = PagesManager.NavigationPage.Navigation.NavigationStack[0];
					}
				}
				finally
				{
					// Busy state is cleared even if resolving or navigating throws.
					SetIsBusy(false);
				}
			}
			else
			{
				NavigationPage mainPage = new NavigationPage(Container.Resolve<MasterDetail>());
				mainPage.BarBackgroundColor = Color.FromHex("#014ea4");

				SetRootPage(mainPage, false);
			}
		}

		private void MyShellViewModel_MasterDetailReady(object sender, EventArgs e)
		{			
		}

        /// <summary>
        /// In-memory properties are cleared synchronously. The persistent copies are cleared on a
        /// background task, so this method can return before the disk is updated.
        /// </summary>
        public override void NavigateToLogin()
		{
			SetApplicationProperty("IsLoggedIn", false);
			SetUser<LorreVikProfile>(null);

			SetUserToken(null, true);

			Task.Run(() =>
			{
				SavePersistentProperty("Customer", null);
				SavePersistentProperty("IdentityTokenKey", null);
				SavePersistentProperty("IsTester", false);
				SavePersistentProperty("cidDos", null);
				SavePersistentProperty("Trips", null);

				SavePersistentProperty("SynevelToken", null);
				SavePersistentProperty("DongleImei", null);
				SavePersistentProperty("SyneVelEmail", null);
				SavePersistentProperty("Dealers", null);
			});
			
			SetApplicationProperty("DongleImei", null);
			SetApplicationProperty("SyneVelEmail", null);
			SetApplicationProperty("Dealers", null);

			SetApplicationProperty("Customer", null);
			SetApplicationProperty("cidDos", null);			
			SetApplicationProperty("IdentityTokenKey", null);
			SetApplicationProperty("IsTester", false);
			SetApplicationProperty("Trips", null);

			// "Trips" was just set to null. Removing the key as well makes ContainsKey("Trips")
			// false afterwards.
			if (ApplicationProperties.ContainsKey("Trips"))
			{
				ApplicationProperties.Remove("Trips");
			}


			var module = Container.Resolve(typeof(Onboarding.Module)) as IAppModule;

			// Root-page replacement is marshalled to the main thread.
			Device.BeginInvokeOnMainThread(() =>
			{
				SetRootPage(module.SecondaryStartPage, true);
			});
		}

        /// <summary>
        /// Returns the stored flag without showing any dialog. A missing key or a non-bool value
        /// counts as logged out.
        /// </summary>
        public bool IsLoggedInLight()
        {
			if (ApplicationProperties.ContainsKey("IsLoggedIn"))
			{
				var value = GetApplicationProperty("IsLoggedIn") as bool?;
                if (value != null)
                {
                    if (value == false)
                    {
                        return false;
                    }
                    return (bool)value;
                }
			}
			return false;
        }

        /// <summary>
        /// Returns the same answer as IsLoggedInLight, but whenever the answer is false it also
        /// offers a dialog whose OK action calls NavigateToLogin.
        /// </summary>
        public override bool IsLoggedIn()
		{
			string information = TranslatorManager.GetTranslation("Information");
			string notConnectedMsg = TranslatorManager.GetTranslation("NotConnectedMessage");
			string login = TranslatorManager.GetTranslation("login");
			string later = TranslatorManager.GetTranslation("Later");

			if (ApplicationProperties.ContainsKey("IsLoggedIn"))
			{
				var value = GetApplicationProperty("IsLoggedIn") as bool?;

				if (value != null)
				{
					if (value == false)
					{	
						ShowOkCancelDialog(information, notConnectedMsg, login, later, delegate {
							NavigateToLogin();
						});
					}
					return (bool)value;
				}
			}

			ShowOkCancelDialog(information, notConnectedMsg, login, later, delegate {
				NavigateToLogin();
			});
			return false;
		}

        public override void NavigateToPage(Type page, bool isModal = false, NavigationParameters parameters = null, bool animated = true)
		{
			// Only types derived from Page are forwarded to the base navigation. Other types are
			// not passed on.
			if (typeof(Page).GetTypeInfo().IsAssignableFrom(page.GetTypeInfo()))
			{
				base.NavigateToPage(page, isModal, parameters, animated);
				return;
			}

			if (typeof(ContentView).GetTypeInfo().IsAssignableFrom(page.GetTypeInfo()))
			{
				var previous = PagesManager.CurrentPage as Page;
			}
		}

		/// <summary>
		/// Reads the profile from memory first. If it is absent, the call blocks on the disk load
		/// and returns that result, which may also be null.
		/// </summary>
		public override LorreVikProfile GetUser<LorreVikProfile>() 
		{
			var user = (LorreVikProfile)GetApplicationProperty("LorreVikProfile");

			if (user == null)
			{
				// get the property on disk
				user = LoadPersistentPropertyAsync<LorreVikProfile>("LorreVikProfile").Result;
			}

			return user;
		}

		/// <summary>
		/// The disk save is started without being awaited. The in-memory copy is set immediately.
		/// </summary>
		public override void SetUser<LorreVikProfile>(LorreVikProfile user) 
		{
			SavePersistentPropertyAsync("LorreVikProfile", user);
			SetApplicationProperty("LorreVikProfile", user);
		}

		/// <summary>
		/// Fetches the history with the user token. It switches the menu icon to the red variant if
		/// any item has UnRead set to true, and gives each item the icon whose messageType matches
		/// its Type text. Any exception returns the last saved list instead.
		/// </summary>
		public async Task<List<NotificationHistoryDTO>> GetNotificationHistory()
		{	
			List<NotificationHistoryDTO> notifs = null;
			try
			{
				notifs = await NotificationsOperations.GetNotificationHistory(GetUserToken(true));

				var imageConverter = new WhiteLabelImageToImageSourceConverter();
				if (notifs != null && notifs.Any(x => x.UnRead.HasValue && x.UnRead.Value))
				{
					NotificationIcon = imageConverter.Convert(WhiteLabelSettings.global.menuBar.notificationRedButton.icon, null, null, null) as ImageSource;
				}
				else
				{
					NotificationIcon = imageConverter.Convert(WhiteLabelSettings.global.menuBar.notificationButton.icon, null, null, null) as ImageSource;
				}

				foreach (var push in notifs)
				{
					var icon = WhiteLabelSettings.notification.iconType.FirstOrDefault(x => x.messageType == push.Type.ToString());
					if (icon != null)
						push.PushTypeImage = imageConverter.Convert(icon.messageIcon, null, null, null) as ImageSource;
				}

				await SavePersistentPropertyAsync("NotificationHistoryKey", notifs);
			}
			catch
			{
				notifs = await LoadPersistentPropertyAsync<List<NotificationHistoryDTO>>("NotificationHistoryKey");
			}
			return notifs;				
		}

		/// <summary>
		/// The bool result is passed as the sender argument, so handlers read it from sender.
		/// </summary>
		public void RaiseBioMetricAnalyseDone(bool result)
		{
			if (BioMetricAnalyseDone != null)
			{
				BioMetricAnalyseDone(result, null);
			}
		}

		/// <summary>
		/// As with BioMetricAnalyseDone, handlers receive the result as sender, with null event
		/// args.
		/// </summary>
		public void RaiseItsMeEvent(bool result)
		{
			if (ItsMeEvent != null)
			{
				ItsMeEvent(result, null);
			}
		}

		public void RegisterToEventDeepLinkItsMe()
		{

		}

		/// <summary>
		/// Shows a translated warning. The connectivity failure itself carries no details to
		/// display.
		/// </summary>
		public async override void ActionNoConnexionException()
		{
			await ShowMessage(TranslatorManager.GetTranslation("Warning"), TranslatorManager.GetTranslation("NoInternetConnectionMessage"), "OK");
		}

		/// <summary>
		/// The exception's details are not shown. Users only see the generic translated "try again"
		/// message.
		/// </summary>
		public async override void ActionServiceException(ServiceException ex)
		{
			await ShowMessage(TranslatorManager.GetTranslation("Information"), TranslatorManager.GetTranslation("ErrorTryAgain"), "OK");
		}

		/// <summary>
		/// Uses the same generic message as ActionServiceException for any other unhandled
		/// exception.
		/// </summary>
		public async override void ActionUnHandledException(Exception ex)
		{
			await ShowMessage(TranslatorManager.GetTranslation("Information"), TranslatorManager.GetTranslation("ErrorTryAgain"), "OK");
		}
	}
}
