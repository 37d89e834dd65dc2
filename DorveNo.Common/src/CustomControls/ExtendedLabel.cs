/*
 * Extends Label with two string bindable properties, both defaulting to empty and one-way, so
 * styles, XAML and bindings can set font names that the renderers read.
 */
using Xamarin.Forms;

namespace DorveNo.Common.CustomControls
{
    /// <summary>
    /// Label with the font names read by the platform renderers, like ExtendedEntry.
    /// </summary>
    public class ExtendedLabel : Label
    {
        /// <summary>
        /// Only forwards to GetValue and SetValue; bindings set the BindableProperty directly, so
        /// logic added here would not run.
        /// </summary>
        public string FontName { get { return (string)GetValue(FontNameProperty); } set { SetValue(FontNameProperty, value); } }
        public static readonly BindableProperty FontNameProperty =
            BindableProperty.Create(propertyName: nameof(FontName), returnType: typeof(string), declaringType: typeof(ExtendedLabel), defaultValue: string.Empty, defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// Same pattern as FontName.
        /// </summary>
        public string FriendlyFontName { get { return (string)GetValue(FriendlyFontNameProperty); } set { SetValue(FriendlyFontNameProperty, value); } }
        public static readonly BindableProperty FriendlyFontNameProperty =
            BindableProperty.Create(propertyName: nameof(FriendlyFontName), returnType: typeof(string), declaringType: typeof(ExtendedLabel), defaultValue: string.Empty, defaultBindingMode: BindingMode.OneWay);
    }
}
