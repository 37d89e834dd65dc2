/*
 * Keeps the user's trips in memory, with two fallbacks under the same "Trips" key: the application
 * property, then synchronous persistent storage. UpdateElements writes the collection back to both
 * on a background task.
 */
using MobileFabric.Infrastructure.Interfaces;
using System;
using DorveNo.Common.Classes;
using DorveNo.DataTransferObjects.DTO.Travel;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace DorveNo.Common.Managers
{
    public class TripManager
    {
        private IShellViewModel _shellViewModel;

        private bool _isSavingElements;

        private string _elementName;

        private ObservableCollection<Trip> _elements;

        public TripManager(IShellViewModel shellViewModel)
        {
            _shellViewModel = shellViewModel;
            _elementName = "Trips";
        }

        /// <summary>
        /// Unlike HozintManager, this returns the cached instance itself, so callers' edits change
        /// the cache. When nothing is found, a fresh empty collection is returned but not cached,
        /// so items added to it are kept only once it is passed to UpdateElements.
        /// </summary>
        public ObservableCollection<Trip> GetElements()
        {
            if (_elements == null || _elements.Count == 0)
            {
                _elements = _shellViewModel.GetApplicationProperty("Trips") as ObservableCollection<Trip>;
                if (_elements == null || _elements.Count == 0)
                {
                    _elements = _shellViewModel.LoadPersistentProperty<ObservableCollection<Trip>>("Trips", null);
                    if (_elements == null || _elements.Count == 0)
                    {
                        return new ObservableCollection<Trip>();
                    }
                }
            }
            return _elements;
        }

        /// <summary>
        /// Only null is rejected, so an empty collection clears the stored trips. A call made while
        /// an earlier save is running is dropped, and the catch clears the flag so later saves
        /// still run.
        /// </summary>
        public Task UpdateElements(ObservableCollection<Trip> elements)
        {
            return Task.Run(() =>
            {
                try
                {
                    if (elements != null && !_isSavingElements)
                    {
                        _isSavingElements = true;
                        _elements = elements;
                        _shellViewModel.SetApplicationProperty("Trips", elements);
                        _shellViewModel.SavePersistentProperty("Trips", _elements);
                        _isSavingElements = false;
                    }
                }
                catch (Exception)
                {
                    _isSavingElements = false;
                }
            });
        }
    }
}
