// Stands in for the phone's ILocalize: the phone's language is the setting DORVENO_LANGUAGE (default "en"). As on a
// Belgian phone, nl and fr are the Belgian cultures (nl-BE, fr-BE) and en is en-GB: the cultures the app reads.
using System.Globalization;
using DorveNo.Common.Services;

namespace DorveNo.Phone.Services
{
    public sealed class Localize : ILocalize
    {
        public CultureInfo GetCurrentCultureInfo()
        {
            var language = Asked.Setting("DORVENO_LANGUAGE", "en");
            return new CultureInfo(language == "nl" || language == "fr" ? language + "-BE" : language == "en" ? "en-GB" : language);
        }
    }
}
