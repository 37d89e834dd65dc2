/*
 * Holds white-label settings looked up by an app GUID in persistent storage. The shell view model
 * arrives through SetShellViewModel after construction, so that call must come before GetElements
 * or UpdateElements.
 */
using MobileFabric.Infrastructure.Interfaces;
using Newtonsoft.Json;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using DorveNo.Common.Classes;

namespace DorveNo.Common.Managers
{
    public class WhiteLabelResourcesManager
    {
        private IShellViewModel _shellViewModel;
        /// <summary>
        /// A single value not keyed by appGuid: after the first non-null load, GetElements returns
        /// it whatever GUID is passed.
        /// </summary>
        public WhiteLabelSettings _elements;
        private bool _isSavingElements;

        public WhiteLabelResourcesManager()
        {
        }

        public void SetShellViewModel(IShellViewModel shellViewModel)
        {
            _shellViewModel = shellViewModel;
        }

        /// <summary>
        /// A null load is not kept, so the next call queries storage again; the .Result wait runs
        /// on a pool thread.
        /// </summary>
        public Task<WhiteLabelSettings> GetElements(string appGuid)
        {
            return Task.Run(() =>
            {
                if (_elements == null)
                {
                    _elements = _shellViewModel.LoadPersistentPropertyAsync<WhiteLabelSettings>(appGuid, null, false).Result;
                }
                return _elements;
            });
        }

        /// <summary>
        /// The finally clears the flag even when saving throws, and that exception surfaces through
        /// the returned task. A call made while a save is running does nothing.
        /// </summary>
        public Task UpdateElements(WhiteLabelSettings elements, string appGuid)
        {
            return Task.Run(() =>
            {
                if (elements != null && !_isSavingElements)
                {
                    _isSavingElements = true;
                    try
                    {
                        _elements = elements;
                        _shellViewModel.SavePersistentPropertyAsync(appGuid, _elements, false).Wait();
                    }
                    finally
                    {
                        _isSavingElements = false;
                    }
                }
            });
        }

        /// <summary>
        /// Expects an embedded resource named "DorveNo.Common.JsonData.&lt;appGuid&gt;.json"
        /// holding one settings object.
        /// </summary>
        private WhiteLabelSettings LoadElementsFromLocalJson(string appGuid)
        {
            var assembly = typeof(WhiteLabelResourcesManager).GetTypeInfo().Assembly;
            string resourceId = "DorveNo.Common.JsonData." + appGuid + ".json";
            using (var stream = assembly.GetManifestResourceStream(resourceId))
            {
                using (var reader = new StreamReader(stream))
                {
                    using (JsonTextReader jsonReader = new JsonTextReader(reader))
                    {
                        return new JsonSerializer().Deserialize<WhiteLabelSettings>(jsonReader);
                    }
                }
            }
        }
    }
}
