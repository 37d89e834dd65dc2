using System.Globalization;

namespace DorveNo.Common.Resources
{
    /// <summary>
    /// The culture of every lookup in AppResources.resx; the texts are read through a
    /// ResourceManager on "DorveNo.Common.Resources.AppResources".
    /// </summary>
    public class AppResources
    {
        public static CultureInfo Culture { get; set; }
    }
}
