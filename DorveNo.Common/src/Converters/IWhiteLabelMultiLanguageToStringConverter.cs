/*
 * Turns a bound multi-language white-label text into the string for the current language, for
 * one-way bindings only.
 */
using System;
using System.Globalization;
using DorveNo.Common.Classes;
using Xamarin.Forms;

namespace DorveNo.Common.Converters
{
    /// <summary>
    /// A white-label text (fr/nl/en) to the string of the current language.
    /// </summary>
    public class IWhiteLabelMultiLanguageToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any value that isn't that text type reaches the translator as null.
            return TranslatorManager.GetTranslationWhiteLabel(value as IWhiteLabelMultiLanguage);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
