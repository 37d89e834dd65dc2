/*
 * Caches travel reports, countries, info pages, survival guides and notifications in memory,
 * backed by persistent storage reached through IShellViewModel. A Get method uses its cached
 * collection when it is non-empty and otherwise loads it under a fixed storage key, blocking on
 * the async load. Reports alone fall back to a JSON resource embedded in the assembly; the other
 * collections return null when nothing is stored. Update methods run on a background task, replace
 * the cache, set an application property and persist under the same key, swallowing any exception.
 */
using System;
using System.Collections.Generic;
using System.Net.Http.Headers;
using System.Net.Http;
using System.Threading.Tasks;
using MobileFabric.Infrastructure.Interfaces;
using Newtonsoft.Json;
using DorveNo.Common.Classes;
using System.IO;
using System.Collections.ObjectModel;
using DorveNo.DataTransferObjects.DTO.Travel;
using DorveNo.DataTransferObjects;
using DorveNo.DataTransferObjects.DTO.Travel.Hozint;
using System.Reflection;

namespace DorveNo.Common.Managers
{
    public class HozintManager
    {
        private IShellViewModel _shellViewModel;

        /// <summary>
        /// Lets UpdateElements drop a call that arrives while an earlier report save is still
        /// running, instead of queuing it.
        /// </summary>
        private bool _isSavingElements;

        /// <summary>
        /// Set once in the constructor and used only to build the embedded resource name for the
        /// report fallback.
        /// </summary>
        private string _elementName;

        private ObservableCollection<Report> _elements;

        private ObservableCollection<Report> _noHozintelements;

        private ObservableCollection<Country> _countries;

        private ObservableCollection<TravelDetail> _infosPages;

        private ObservableCollection<SurvivalGuide> _guides;

        private ObservableCollection<NotificationReportDTO> _notifications;

        public HozintManager(IShellViewModel shellViewModel)
        {
            _shellViewModel = shellViewModel;
            _elementName = "HozintReports";
        }

        /// <summary>
        /// Lookup order is cache, then persistent "ReportsHozintKey", then the embedded JSON; an
        /// empty stored list counts as missing. .Result blocks the calling thread until the storage
        /// load finishes.
        /// </summary>
        public ObservableCollection<Report> GetElements()
        {
            if (_elements == null || _elements.Count == 0)
            {
                _elements = _shellViewModel.LoadPersistentPropertyAsync<ObservableCollection<Report>>("ReportsHozintKey", null, false).Result;
                if (_elements == null || _elements.Count == 0)
                {
                    _elements = LoadElementsFromLocalJson();
                }
            }
            // Returns a new collection holding the cached items, so adding or removing items there
            // leaves the cache unchanged, though the item objects are shared.
            return new ObservableCollection<Report>(_elements);
        }

        /// <summary>
        /// When the cache is empty it returns the storage task directly without keeping its result,
        /// so only UpdateNoHozintElements fills _noHozintelements. Otherwise it returns the cached
        /// instance itself, not a copy.
        /// </summary>
        public Task<ObservableCollection<Report>> GetNoHozintElements()
        {
            if (_noHozintelements == null || _noHozintelements.Count == 0)
            {
                return _shellViewModel.LoadPersistentPropertyAsync<ObservableCollection<Report>>("NoReportsHozintKey", null, false);
            }
            return Task.Run(() => { return _noHozintelements; });
        }

        /// <summary>
        /// Null is returned both when nothing is stored and when an empty list is stored; callers
        /// must handle null.
        /// </summary>
        public ObservableCollection<Country> GetCountries()
        {
            if (_countries == null || _countries.Count == 0)
            {
                _countries = _shellViewModel.LoadPersistentPropertyAsync<ObservableCollection<Country>>("Countries", null, false).Result;
                if (_countries == null || _countries.Count == 0)
                {
                    return null;
                }
            }
            return new ObservableCollection<Country>(_countries);
        }

        /// <summary>
        /// Same cache, storage and null rules as GetCountries, under the "InfosPage" key.
        /// </summary>
        public ObservableCollection<TravelDetail> GetInfosPage()
        {
            if (_infosPages == null || _infosPages.Count == 0)
            {
                _infosPages = _shellViewModel.LoadPersistentPropertyAsync<ObservableCollection<TravelDetail>>("InfosPage", null, false).Result;
                if (_infosPages == null || _infosPages.Count == 0)
                {
                    return null;
                }
            }
            return new ObservableCollection<TravelDetail>(_infosPages);
        }

        /// <summary>
        /// Same cache, storage and null rules as GetCountries, under the "Guides" key.
        /// </summary>
        public ObservableCollection<SurvivalGuide> GetGuides()
        {
            if (_guides == null || _guides.Count == 0)
            {
                _guides = _shellViewModel.LoadPersistentPropertyAsync<ObservableCollection<SurvivalGuide>>("Guides", null, false).Result;
                if (_guides == null || _guides.Count == 0)
                {
                    return null;
                }
            }
            return new ObservableCollection<SurvivalGuide>(_guides);
        }

        /// <summary>
        /// Same rules as GetCountries under "Notifications": after UpdateNotifications saves an
        /// empty list, the cache counts as empty, the reload returns that empty list and the method
        /// returns null.
        /// </summary>
        public ObservableCollection<NotificationReportDTO> GetNotificationReports()
        {
            if (_notifications == null || _notifications.Count == 0)
            {
                _notifications = _shellViewModel.LoadPersistentPropertyAsync<ObservableCollection<NotificationReportDTO>>("Notifications", null, false).Result;
                if (_notifications == null || _notifications.Count == 0)
                {
                    return null;
                }
            }
            return new ObservableCollection<NotificationReportDTO>(_notifications);
        }


        /// <summary>
        /// Null or empty input is ignored, and so is any call made while _isSavingElements is set;
        /// both cases complete without saving.
        /// </summary>
        public Task UpdateElements(ObservableCollection<Report> elements)
        {
            return Task.Run(async () =>
            {
                try
                {
                    if (elements != null && elements.Count > 0 && !_isSavingElements)
                    {
                        _isSavingElements = true;
                        _elements = elements;
                        // The application property is set before the persistent save, so in-memory
                        // readers see the new reports even if persisting fails.
                        _shellViewModel.SetApplicationProperty("ReportsHozintKey", elements);
                        // The caller's collection itself is cached and persisted, not a copy.
                        await _shellViewModel.SavePersistentPropertyAsync("ReportsHozintKey", _elements, false);
                        _isSavingElements = false;
                    }
                }
                catch (Exception)
                {
                    // Clearing the flag on failure keeps one failed save from blocking every later
                    // UpdateElements call.
                    _isSavingElements = false;
                }
            });
        }

        /// <summary>
        /// Has no saving guard, so overlapping calls can each save; null or empty input is ignored
        /// and any exception is discarded.
        /// </summary>
        public Task UpdateNoHozintElements(ObservableCollection<Report> elements)
        {
            return Task.Run(async () =>
            {
                try
                {
                    if (elements != null && elements.Count > 0)
                    {
                        _noHozintelements = elements;
                        _shellViewModel.SetApplicationProperty("NoReportsHozintKey", elements);
                        await _shellViewModel.SavePersistentPropertyAsync("NoReportsHozintKey", elements, false);
                    }
                }
                catch (Exception)
                {
                }
            });
        }

        /// <summary>
        /// Null or empty input leaves the cached info pages unchanged; errors are discarded.
        /// </summary>
        public Task UpdateInfosPage(ObservableCollection<TravelDetail> details)
        {
            return Task.Run(async () =>
            {
                try
                {
                    if (details != null && details.Count > 0)
                    {
                        _infosPages = details;
                        _shellViewModel.SetApplicationProperty("InfosPage", details);
                        await _shellViewModel.SavePersistentPropertyAsync("InfosPage", details, false);
                    }
                }
                catch (Exception)
                {
                }
            });
        }

        /// <summary>
        /// Null or empty input leaves the cached countries unchanged; errors are discarded.
        /// </summary>
        public Task UpdateCountries(ObservableCollection<Country> countries)
        {
            return Task.Run(async () =>
            {
                try
                {
                    if (countries != null && countries.Count > 0)
                    {
                        _countries = countries;
                        _shellViewModel.SetApplicationProperty("Countries", _countries);
                        await _shellViewModel.SavePersistentPropertyAsync("Countries", _countries, false);
                        _isSavingElements = false;
                    }
                }
                catch (Exception)
                {
                }
            });
        }

        /// <summary>
        /// Null or empty input leaves the cached guides unchanged; errors are discarded.
        /// </summary>
        public Task UpdateGuides(ObservableCollection<SurvivalGuide> guides)
        {
            return Task.Run(async () =>
            {
                try
                {
                    if (guides != null && guides.Count > 0)
                    {
                        _guides = guides;
                        _shellViewModel.SetApplicationProperty("Guides", _guides);
                        await _shellViewModel.SavePersistentPropertyAsync("Guides", _guides, false);
                    }
                }
                catch (Exception)
                {
                }
            });
        }

        public Task UpdateNotifications(ObservableCollection<NotificationReportDTO> notifications)
        {
            return Task.Run(async () =>
            {
                try
                {
                    // Only null is rejected here, so an empty collection is cached and persisted,
                    // which clears the stored notifications.
                    if (notifications != null)
                    {
                        _notifications = notifications;
                        _shellViewModel.SetApplicationProperty("Notifications", _notifications);
                        await _shellViewModel.SavePersistentPropertyAsync("Notifications", _notifications, false);
                    }
                }
                catch (Exception)
                {
                }
            });
        }

        /// <summary>
        /// Reads the embedded resource "DorveNo.Common.JsonData.HozintReports.json" as a JSON array
        /// of reports. If the resource is missing, GetManifestResourceStream returns null and the
        /// StreamReader constructor throws ArgumentNullException.
        /// </summary>
        private ObservableCollection<Report> LoadElementsFromLocalJson()
        {
            var assembly = typeof(HozintManager).GetTypeInfo().Assembly;
            string resourceId = "DorveNo.Common.JsonData." + _elementName + ".json";
            using (var stream = assembly.GetManifestResourceStream(resourceId))
            {
                using (var reader = new StreamReader(stream))
                {
                    using (JsonTextReader jsonReader = new JsonTextReader(reader))
                    {
                        return new ObservableCollection<Report>(new JsonSerializer().Deserialize<List<Report>>(jsonReader));
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the categories from the embedded JSON on every call; nothing is cached.
        /// </summary>
        public ObservableCollection<Categories> LoadCategoriesFromLocalJson()
        {
            var assembly = typeof(HozintManager).GetTypeInfo().Assembly;
            string resourceId = "DorveNo.Common.JsonData.Categories.json";
            using (var stream = assembly.GetManifestResourceStream(resourceId))
            {
                using (var reader = new StreamReader(stream))
                {
                    using (JsonTextReader jsonReader = new JsonTextReader(reader))
                    {
                        return new ObservableCollection<Categories>(new JsonSerializer().Deserialize<List<Categories>>(jsonReader));
                    }
                }
            }
        }
    }
}
