/*
 * Gives bindings the density-matched URL string of a white-label image, chosen by
 * ImageHelper.GetRightSizeImageUrl.
 */
using System;
using System.Globalization;
using DorveNo.Common.Classes;
using DorveNo.Common.Helpers;
using Xamarin.Forms;

namespace DorveNo.Common.Converters
{
    /// <summary>
    /// A white-label image to the URL of the screen's density.
    /// </summary>
    public class WhiteLabelImageToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The "as" cast turns any value that is not an IWhiteLabelMultiResolution into null,
            // which the helper returns as null.
            return ImageHelper.GetRightSizeImageUrl(value as IWhiteLabelMultiResolution);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only.
            throw new NotSupportedException();
        }
    }
}
