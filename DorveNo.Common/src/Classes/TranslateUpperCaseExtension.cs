/*
 * Same three-step lookup as TranslateExtension (app-specific resources, shared resources, then the
 * raw key), but the result is upper-cased; null Text still returns an empty string.
 */
using System;
using System.Reflection;
using System.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MobileFabric.Infrastructure.Classes;
using DorveNo.Common.Resources;

namespace DorveNo.Common.Classes
{
    [ContentProperty("Text")]
    public class TranslateUpperCaseExtension : IMarkupExtension
    {
        private const string ResourceId = "DorveNo.Common.Resources.AppResources";

        private readonly MobileFabricApplication _mobileApplication;

        public string Text { get; set; }

        public TranslateUpperCaseExtension()
        {
            _mobileApplication = Application.Current as MobileFabricApplication;
        }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Text == null)
                return "";

            string translation = null;

            if (_mobileApplication != null)
            {
                // Resources are located through TranslateExtension's assembly; an exception from
                // the app-specific set is swallowed so the shared set is tried next.
                var resourceManagerApp = new ResourceManager(ResourceId + _mobileApplication.ApplicationIdentifierString, typeof(TranslateExtension).GetTypeInfo().Assembly);
                if (resourceManagerApp != null)
                {
                    try
                    {
                        translation = resourceManagerApp.GetString(Text, AppResources.Culture);
                    }
                    catch
                    {
                    }
                }
            }

            if (translation == null)
            {
                var resourceManager = new ResourceManager(ResourceId, typeof(TranslateExtension).GetTypeInfo().Assembly);
                if (resourceManager != null)
                {
                    translation = resourceManager.GetString(Text, AppResources.Culture);
                }
            }

            if (translation == null)
            {
                translation = Text; // returns the key, which GETS DISPLAYED TO THE USER
            }

            // ToUpper() uses the thread's current culture, not AppResources.Culture, so casing
            // follows the device culture; a key returned as the fallback is upper-cased too.
            return translation.ToUpper();
        }
    }
}
