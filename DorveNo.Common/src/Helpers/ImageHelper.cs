using DorveNo.Common.Classes;
using Xamarin.Forms;

namespace DorveNo.Common.Helpers
{
    public static class ImageHelper
    {
        /// <summary>
        /// The URL of the variant for the screen's scaling factor (1, 1.5, 2, 3), x1 when that
        /// variant is missing; null without an image.
        /// </summary>
        public static string GetRightSizeImageUrl(IWhiteLabelMultiResolution image)
        {
            if (image == null)
                return null;

            var scale = Device.Info.ScalingFactor;
            string url;
            if (scale >= 3)
                url = image.x3;
            else if (scale >= 2)
                url = image.x2;
            else if (scale >= 1.5)
                url = image.x15;
            else
                url = image.x1;

            return string.IsNullOrEmpty(url) ? image.x1 : url;
        }
    }
}
