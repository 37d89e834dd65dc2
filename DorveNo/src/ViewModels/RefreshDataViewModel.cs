/*
 * Fills shared application properties from locally stored JSON for reports, categories, countries,
 * country info pages and survival guides. It can then start background web refreshes that write
 * fresh data back through the HozintManager. LoadAppContent is the entry point: it stores the user
 * token in a field and calls each Load method in turn. Each Load method reads from the manager,
 * publishes any non-null result under a fixed string key, and may call an UpdateXInBackground
 * method. That method checks connectivity and wraps an UpdateXExec task in CallAuthorizedService.
 * Each Exec task runs on the thread pool, fetches data for the current language and passes it to
 * the manager's matching Update method.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Practices.Unity;
using MobileFabric.Communication.Classes;
using MobileFabric.Infrastructure.Classes;
using MobileFabric.Infrastructure.Interfaces;
using DorveNo.Common.Classes;
using DorveNo.Common.Managers;
using DorveNo.DataTransferObjects.DTO.Travel;
using DorveNo.DataTransferObjects.DTO.Travel.Hozint;
using DorveNo.Operations.CountryInfoPage;
using DorveNo.Operations.Hozint;
using DorveNo.Operations.NotificationReport;
using DorveNo.Operations.SurvivalGuides;
using Xamarin.Forms;

namespace DorveNo.ViewModels
{
    /// <summary>
    /// View model with no page data of its own; other view models read what it publishes through
    /// the keys passed to SetApplicationProperty.
    /// </summary>
    public class RefreshDataViewModel : BaseViewModel
    {
        /// <summary>
        /// Single source for both sides of the refresh: the Get methods read locally saved data,
        /// and the Update methods take the downloaded results.
        /// </summary>
        private HozintManager _hozintManager;
        /// <summary>
        /// Set by LoadAppContent and read by UpdateReportsExec for the report and notification
        /// requests, so a report refresh started before LoadAppContent runs sees it as null.
        /// </summary>
        private string _token;

        public RefreshDataViewModel(IUnityContainer container,
                                    IShellViewModel shellViewModel,
                                    HozintManager hozintManager)
            : base(container, shellViewModel)
        {
            // Kept for the lifetime of the view model; every Load and Exec method reads from or
            // writes to it.
            _hozintManager = hozintManager;
        }

		/// <summary>
		/// Loads the app content.
		/// </summary>
		/// <param name="callWebServices">If set to <c>true</c> call web services.</param>
        /// <param name="loadReports">If set to <c>true</c> load the reports.</param>
        public void LoadAppContent(bool callWebServices, bool loadReports)
        {
            // Exceptions thrown synchronously by the loaders are caught and discarded here.
            // Because LoadReports is async void, anything it throws after its first await does not
            // come back to this catch.
            try
            {
                // Read before any loader runs, so the report refresh started below uses this
                // value.
                _token = ShellViewModel.GetUserToken(true);

                // Cached JSON from the file system is always loaded; when callWebServices is false,
                // no background refresh is started.
                {
                    //Load reports
                    if (loadReports)
                    {
                        // LoadReports is not awaited. It returns at its first await, so
                        // categories, countries, info pages and guides may be published before
                        // "NoReportsHozintKey" is set.
                        LoadReports(callWebServices);
                    }

                    //Load categories
                    LoadCategories();

                    //Load countries
                    LoadCountries(callWebServices);

                    //Load infos pages
                    LoadInfosCountry(callWebServices);

                    //Load Survival Guide
                    LoadGuides(callWebServices);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Publishes the Hozint reports, then awaits the no-Hozint reports, and only after both
        /// local reads starts the web refresh when callWebServices is true.
        /// </summary>
        private async void LoadReports(bool callWebServices)
        {
            //Get Json on file system
            var result = _hozintManager.GetElements();
            // A null result leaves whatever was already stored under the key unchanged instead of
            // overwriting it with null.
            if (result != null)
            {
                //Set reports hozint to takes on Hozint page
                ShellViewModel.SetApplicationProperty("ReportsHozintKey", result);
            }

            //Get Json on file system
            var resultNoHozint = await _hozintManager.GetNoHozintElements();
            // Same null rule as above; a null result keeps the previous "NoReportsHozintKey"
            // value.
            if (resultNoHozint != null)
            {
                //Set no hozint reports to takes on Hozint page
                ShellViewModel.SetApplicationProperty("NoReportsHozintKey", resultNoHozint);
            }

            //Update reports Hozint
            if (callWebServices)
            {
                // Reached only after the await above completes, so the refresh cannot start before
                // the local no-Hozint reports have been read.
                UpdateReportsInBackground();
            }
        }

        /// <summary>
        /// Categories are only read locally; no web refresh is started for them in this class.
        /// </summary>
        private void LoadCategories()
        {
            //Get Json on file system
            var result = _hozintManager.LoadCategoriesFromLocalJson();
            // A null result from the local read leaves "CategoriesHozintKey" untouched.
            if (result != null)
            {
				//Set categories hozint to takes on Hozint page
				ShellViewModel.SetApplicationProperty("CategoriesHozintKey", result);
            }
        }

        /// <summary>
        /// Same pattern as the other loaders: local read first, publish if non-null, then an
        /// optional refresh.
        /// </summary>
        private void LoadCountries(bool callWebServices)
        {
            //Get Json on file system
            var result = _hozintManager.GetCountries();
            // Publishes under "Countries"; a null result keeps the previous value.
            if (result != null)
            {
                //Set countries
                ShellViewModel.SetApplicationProperty("Countries", result);
            }

            //Update countries
            if (callWebServices)
            {
                // Called synchronously, but the work runs inside CallAuthorizedService and a
                // Task.Run, so this returns before new countries arrive.
                UpdateCountriesInBackground();
            }
        }

        /// <summary>
        /// Loads the country info pages locally and can schedule their refresh.
        /// </summary>
        private void LoadInfosCountry(bool callWebServices)
        {
            //Get Json on file system
            var result = _hozintManager.GetInfosPage();
            // Publishes under "InfosPage" only when the local read returned something.
            if (result != null)
            {
                //Set infos pages
                ShellViewModel.SetApplicationProperty("InfosPage", result);
            }

            //Update infos pages
            if (callWebServices)
            {
                // The refreshed pages are handed to the manager; this method does not republish
                // "InfosPage" afterwards.
                UpdateInfosPageInBackground();
            }
        }

        /// <summary>
        /// Last loader called by LoadAppContent; loads survival guides locally.
        /// </summary>
        private void LoadGuides(bool callWebServices)
        {
            //Get Json on file system
            var result = _hozintManager.GetGuides();
            // Publishes under "Guides" only when the local read is non-null.
            if (result != null)
            {
                //Set survival guides
                ShellViewModel.SetApplicationProperty("Guides", result);
            }

            //Update survival guides
            if (callWebServices)
            {
                // As with the other refreshes, the application property is not updated here after
                // the download.
                UpdateGuidesInBackground();
            }
        }

        /// <summary>
        /// Public entry for a report refresh. When the device is offline it does nothing and shows
        /// no message.
        /// </summary>
        public void UpdateReportsInBackground()
        {
            // Each background refresh repeats this connectivity check before calling the service
            // wrapper.
            if (MobileFabricApplication.ShellViewModel.ConnectivityService.IsConnected())
            {
                // The exception callback passed here does nothing. The last callback posts a
                // translated no-internet warning to the main thread, because ShowMessage touches
                // the UI.
                CallAuthorizedService(async () => await UpdateReportsExec(""),
                    false, false, ex => { },
                    () =>
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Warning"),
                            TranslatorManager.GetTranslation("NoInternetConnectionMessage"), "Ok");
                        });
                    });
            }
        }

        private void UpdateCountriesInBackground()
        {
            // Same guard as the report refresh: offline means no request and no message.
            if (MobileFabricApplication.ShellViewModel.ConnectivityService.IsConnected())
            {
                CallAuthorizedService(async () => await UpdateCountriesExec(""),
                    false, false, ex => { },
                    () =>
                    {
                        Device.BeginInvokeOnMainThread(() => 
                        {
                           ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Warning"),
                           TranslatorManager.GetTranslation("NoInternetConnectionMessage"), "Ok");
                        });
                    });
            }
        }

        private void UpdateInfosPageInBackground()
        {
            // Connectivity is checked only once here, before the task is created.
            if (MobileFabricApplication.ShellViewModel.ConnectivityService.IsConnected())
            {
                CallAuthorizedService(async () => await UpdateInfosPageExec(""),
                    false, false, ex => { },
                    () =>
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Warning"),
                            TranslatorManager.GetTranslation("NoInternetConnectionMessage"), "Ok");
                        });
                    });
            }
        }

        private void UpdateGuidesInBackground()
        {
            // Guides refresh: same guard and same callbacks as the other three background updates.
            if (MobileFabricApplication.ShellViewModel.ConnectivityService.IsConnected())
            {
                CallAuthorizedService(async () => await UpdateGuidesExec(""),
                    false, false, ex => { },
                    () =>
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Warning"),
                            TranslatorManager.GetTranslation("NoInternetConnectionMessage"), "Ok");
                        });
                    });
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. The Hozint reports are fetched and saved before the
        /// no-Hozint reports, so if the first request throws, the later ones in this lambda are not
        /// reached.
        /// </summary>
        public Task UpdateReportsExec(string token)
        {
            return Task.Run(() =>
            {
                CallAuthorizedService(async () =>
                {
                    //Get Hozint reports
                    var result = await HozintOperations.GetReports(_token, true, TranslatorManager.GetLanguage());
                    await _hozintManager.UpdateElements(result);
                    //Get No Hozint reports
                    var resultNoHozint = await HozintOperations.GetReports(_token, false, TranslatorManager.GetLanguage());
                    await _hozintManager.UpdateNoHozintElements(resultNoHozint);
                    //Get notification reports
                    if (!string.IsNullOrEmpty(_token))
                    {
                            // Notifications are fetched only for a non-empty token; with a null or
                            // empty _token, only the two report lists are refreshed.
                            var resultNotifs = await NotificationReportOperations.GetNotificationReport(_token);
                            await _hozintManager.UpdateNotifications(resultNotifs);
                    }
                },
                false, false, ex => {},
                () =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                      ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Warning"),
                      TranslatorManager.GetTranslation("NoInternetConnectionMessage"), "Ok");
                    });
                });
            });
        }

        /// <summary>
        /// Downloads countries for the current language and stores them through the manager; no
        /// token is sent.
        /// </summary>
        private Task UpdateCountriesExec(string token)
        {
            return Task.Run(() =>
            {
                CallAuthorizedService(async () =>
                {

                    //Get countries
                    var result = await CountryInfoPageOperations.GetCountries(TranslatorManager.GetLanguage());
                    await _hozintManager.UpdateCountries(result);
                },
                false, false, ex => {},
                () =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                      ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Warning"),
                      TranslatorManager.GetTranslation("NoInternetConnectionMessage"), "Ok");
                    });
                });
            });
        }

        /// <summary>
        /// Downloads all country detail pages for the current language and stores them.
        /// </summary>
        private Task UpdateInfosPageExec(string token)
        {
            return Task.Run(() =>
            {
                CallAuthorizedService(async () =>
                {

                    //Get infos pages
                    var result = await CountryInfoPageOperations.GetAllDetails(TranslatorManager.GetLanguage());
                    await _hozintManager.UpdateInfosPage(result);
                },
                false, false, ex => {},
                () =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                      ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Warning"),
                      TranslatorManager.GetTranslation("NoInternetConnectionMessage"), "Ok");
                    });
                });
            });
        }

        /// <summary>
        /// Downloads all survival guides for the current language and stores them.
        /// </summary>
        private Task UpdateGuidesExec(string token)
        {
            return Task.Run(() =>
            {
                CallAuthorizedService(async () =>
                {

                    //Get survival guides
                    var result = await SurvivalGuidesOperations.GetAllSurvivalGuides(TranslatorManager.GetLanguage());
                    await _hozintManager.UpdateGuides(result);
                },
                false, false, ex => {},
                () =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                      ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Warning"),
                      TranslatorManager.GetTranslation("NoInternetConnectionMessage"), "Ok");
                    });
                });
            });
        }

        /// <summary>
        /// Navigation parameters are ignored; this view model loads only when LoadAppContent is
        /// called.
        /// </summary>
        public override void LoadData(NavigationParameters navigationParameters)
        {
        }

        /// <summary>
        /// Empty handlers: connection and service failures routed to these overrides produce no
        /// reaction from this view model.
        /// </summary>
        public override void ActionNoConnexionException()
        {
        }

        public override void ActionServiceException(ServiceException ex)
        {
        }

        public override void ActionUnHandledException(Exception ex)
        {
        }
    }
}
