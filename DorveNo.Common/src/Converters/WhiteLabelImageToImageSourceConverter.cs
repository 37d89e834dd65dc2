using System;
using System.Globalization;
using DorveNo.Common.Classes;
using DorveNo.Common.Helpers;
using Xamarin.Forms;

namespace DorveNo.Common.Converters
{
    /// <summary>
    /// A white-label image (x1/x15/x2/x3 URLs) to the ImageSource of the screen's density; null without an image.
    /// </summary>
    public class WhiteLabelImageToImageSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var url = ImageHelper.GetRightSizeImageUrl(value as IWhiteLabelMultiResolution);
            if (string.IsNullOrEmpty(url))
                return null;
            return ImageSource.FromUri(new Uri(url));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
