/*
 * Static language service whose only state is AppResources.Culture, which both these lookups and
 * the XAML translate extensions read. Integer codes from Settings.Languages map to the cultures
 * fr-BE, nl-BE and en-GB, back again by culture name, and to web locale strings and short labels.
 * Init or a RefreshCulture call must set the culture before GetLanguage runs, since that method
 * reads the culture's Name.
 */
using System.Globalization;
using System.Reflection;
using System.Resources;
using MobileFabric.Infrastructure.Classes;
using MobileFabric.Infrastructure.Interfaces;
using DorveNo.Common.Resources;
using DorveNo.Common.Services;
using Xamarin.Forms;

namespace DorveNo.Common.Classes
{
    public static class TranslatorManager
    {
        public static void Init()
        {
	        // Takes the device culture as the platform's ILocalize implementation reports it,
	        // which may be a culture GetLanguage does not recognise.
	        AppResources.Culture = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
        }

        public static void RefreshCulture(int language)
        {
            switch (language)
            {
                case (int) Settings.Languages.fr:
                    AppResources.Culture = new CultureInfo("fr-BE");
                    break;
                case (int) Settings.Languages.nl:
                    AppResources.Culture = new CultureInfo("nl-BE");
                    break;
                case (int) Settings.Languages.en:
                    AppResources.Culture = new CultureInfo("en-GB");
                    break;
                default:
                    AppResources.Culture = new CultureInfo("nl-BE"); // Default culture
                    break;
            }
        }

        public static CultureInfo GetCurrentCultureInfo()
        {
            return AppResources.Culture;
        }

        /// <summary>
        /// Matches enum member names exactly and case-sensitively: "fr" selects fr-BE, while "FR"
        /// or null fall through to nl-BE.
        /// </summary>
        public static void RefreshCulture(string language)
        {
            if (language == Settings.Languages.en.ToString())
            {
                RefreshCulture((int) Settings.Languages.en);
            }
            else if (language == Settings.Languages.fr.ToString())
            {
                RefreshCulture((int) Settings.Languages.fr);
            }
            else if (language == Settings.Languages.nl.ToString())
            {
                RefreshCulture((int) Settings.Languages.nl);
            }
            else
            {
                RefreshCulture((int) Settings.Languages.nl); // Default culture
            }
        }

        /// <summary>
        /// Same app-specific-then-shared lookup as TranslateExtension, but it returns null rather
        /// than the key when neither set has the entry; a missing shared resource set is not caught
        /// and throws.
        /// </summary>
        public static string GetTranslation(string key)
        {
            var mobileApplication = Application.Current as MobileFabricApplication;

            string translation = null;
            if (mobileApplication != null)
            {
                var resourceManagerApp = new ResourceManager("DorveNo.Common.Resources.AppResources" + mobileApplication.ApplicationIdentifierString, typeof(TranslateExtension).GetTypeInfo().Assembly);
                if (resourceManagerApp != null)
                {
                    try
                    {
                        translation = resourceManagerApp.GetString(key, AppResources.Culture);
                    }
                    catch
                    {
                    }
                }
            }

            if (translation == null)
            {
                var resourceManager = new ResourceManager("DorveNo.Common.Resources.AppResources", typeof(TranslateExtension).GetTypeInfo().Assembly);
                if (resourceManager != null)
                {
                    translation = resourceManager.GetString(key, AppResources.Culture);
                }
            }

            return translation;
        }

        /// <summary>
        /// Uses underscore locale tags; English maps to en_US although the app culture is en-GB,
        /// and unknown codes give fr_BE rather than the nl default used elsewhere.
        /// </summary>
        public static string GetLanguageStrForBellelioWeb(int language)
        {
            switch (language)
            {
                case (int) Settings.Languages.fr:
                    return "fr_BE";
                case (int) Settings.Languages.nl:
                    return "nl_BE";
                case (int) Settings.Languages.en:
                    return "en_US";
                default:
                    return "fr_BE";
            }
        }

        /// <summary>
        /// Reverse of RefreshCulture by exact culture name; any other name, for example "fr-FR"
        /// from Init, is reported as English.
        /// </summary>
        public static int GetLanguage()
        {
            switch (AppResources.Culture.Name)
            {
                case "fr-BE": return (int) Settings.Languages.fr;
                case "nl-BE": return (int) Settings.Languages.nl;
                case "en-GB": return (int) Settings.Languages.en;
            }

            return (int) Settings.Languages.en;
        }

        /// <summary>
        /// RefreshCulture runs first, then the branch below sets the culture again and stores the
        /// enum member under SettingsLanguageKey. Codes other than fr and nl end as en-GB: for an
        /// unknown code 7, RefreshCulture sets nl-BE, then the else branch overwrites it with en-GB
        /// and stores en.
        /// </summary>
        public static void ChangeLanguage(int selectedLang, IShellViewModel shellViewModel)
        {
            RefreshCulture(selectedLang);

            if (selectedLang == (int) Settings.Languages.fr)
            {
                AppResources.Culture = new CultureInfo("fr-BE");
                shellViewModel.SetApplicationProperty(Constants.ModuleConstants.SettingsLanguageKey,
                    Settings.Languages.fr);
            }
            else if (selectedLang == (int) Settings.Languages.nl)
            {
                AppResources.Culture = new CultureInfo("nl-BE");
                shellViewModel.SetApplicationProperty(Constants.ModuleConstants.SettingsLanguageKey,
                    Settings.Languages.nl);
            }
            else
            {
                AppResources.Culture = new CultureInfo("en-GB");
                shellViewModel.SetApplicationProperty(Constants.ModuleConstants.SettingsLanguageKey,
                    Settings.Languages.en);
            }
        }

        /// <summary>
        /// Picks the field for the current language; a null object gives an empty string, but a
        /// null language field is returned as null.
        /// </summary>
        public static string GetTranslationWhiteLabel(IWhiteLabelMultiLanguage translation)
        {
            if (translation == null)
                return string.Empty;

            switch (GetLanguage())
            {
                case (int)Settings.Languages.en:
                    return translation.en;
                case (int)Settings.Languages.nl:
                    return translation.nl;
                case (int)Settings.Languages.fr:
                    return translation.fr;
                default:
                    return translation.en;
            }
        }

        /// <summary>
        /// Unknown codes are labelled "NL", matching RefreshCulture's default.
        /// </summary>
        public static string GetLanguageStringAbrev(int lang)
        {
	        switch (lang)
	        {
				case (int)Settings.Languages.en: return "EN";
				case (int)Settings.Languages.nl: return "NL";
				case (int)Settings.Languages.fr: return "FR";
			}

			return "NL";
		}
    }
}
