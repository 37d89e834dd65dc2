// Stands in for the phone's ILocalize: the phone's language is the setting DORVENO_LANGUAGE (default "en").
using System.Globalization;
using DorveNo.Common.Services;

namespace DorveNo.Phone.Services
{
    public sealed class Localize : ILocalize
    {
        public CultureInfo GetCurrentCultureInfo() => new CultureInfo(Asked.Setting("DORVENO_LANGUAGE", "en"));
    }
}
