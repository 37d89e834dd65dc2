/*
 * XAML markup extension that resolves its Text key to a localized string in AppResources.Culture.
 * It tries an app-specific resource set first, then the shared one, and finally falls back to the
 * key itself; null Text yields an empty string.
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
    public class TranslateExtension : IMarkupExtension
    {
        private const string ResourceId = "DorveNo.Common.Resources.AppResources";

        private readonly MobileFabricApplication _mobileApplication;

        public string Text { get; set; }

        public TranslateExtension()
        {
            // Captured once at construction; if the running application is not a
            // MobileFabricApplication, the app-specific layer is skipped.
            _mobileApplication = Application.Current as MobileFabricApplication;
        }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Text == null)
                return "";

            string translation = null;

            if (_mobileApplication != null)
            {
                // The app-specific set's name is the shared base name with the application
                // identifier appended; a missing set makes GetString throw, and the empty catch
                // turns that into a fall-through to the shared set.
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

            return translation;
        }
    }
}
