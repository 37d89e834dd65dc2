/*
 * Entry subclass that adds bindable properties for placeholder colour, horizontal alignment, font
 * names, email and password modes, suggestions, and two flags named CommentEntry and DecaleText.
 * Each property is a thin wrapper over GetValue and SetValue on a static BindableProperty
 * registered with this type. Values set in XAML, bindings or styles therefore all share one store
 * and raise property-changed notifications. All of them bind one-way by default except
 * IsNoSuggestions. SendPressed starts as an empty delegate, so it can be invoked without a null
 * check.
 */
using System;
using Xamarin.Forms;

namespace DorveNo.Common.CustomControls
{
    public class ExtendedEntry : Entry
    {
        //Action to display a special keyboard on Android and dissmiss the keyboard
        public Action SendPressed = () => { };
        /// <summary>
        /// Defaults to Color.Default, the Xamarin.Forms value meaning the platform's own colour is
        /// kept.
        /// </summary>
        public Color PlaceholderTextColor { get { return (Color)GetValue(PlaceholderTextColorProperty); } set { SetValue(PlaceholderTextColorProperty, value); } }
        /// <summary>
        /// Registered with nameof, so the property name string stays in step with the property if
        /// it is renamed.
        /// </summary>
        public static readonly BindableProperty PlaceholderTextColorProperty =
            BindableProperty.Create(propertyName: nameof(PlaceholderTextColor), returnType: typeof(Color), declaringType: typeof(ExtendedEntry), defaultValue: Color.Default, defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// Defaults to TextAlignment.Start, so text is left-aligned in left-to-right layouts unless
        /// set.
        /// </summary>
        public TextAlignment XAlign { get { return (TextAlignment)GetValue(XAlignProperty); } set { SetValue(XAlignProperty, value); } }
        public static readonly BindableProperty XAlignProperty =
            BindableProperty.Create(propertyName: nameof(XAlign), returnType: typeof(TextAlignment), declaringType: typeof(ExtendedEntry), defaultValue: TextAlignment.Start, defaultBindingMode: BindingMode.OneWay);

        public bool CommentEntry { get { return (bool)GetValue(CommentEntryProperty); } set { SetValue(CommentEntryProperty, value); } }
        public static readonly BindableProperty CommentEntryProperty =
            BindableProperty.Create(propertyName: nameof(CommentEntry), returnType: typeof(bool), declaringType: typeof(ExtendedEntry), defaultValue: false, defaultBindingMode: BindingMode.OneWay);

        //On Android it displays a certain keyboard for emails
        public bool IsMail { get { return (bool)GetValue(IsMailProperty); } set { SetValue(IsMailProperty, value); } }
        /// <summary>
        /// One-way by default, so setting the value on the control does not flow back to a bound
        /// source.
        /// </summary>
        public static readonly BindableProperty IsMailProperty =
            BindableProperty.Create(propertyName: nameof(IsMail), returnType: typeof(bool), declaringType: typeof(ExtendedEntry), defaultValue: false, defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// The setter does nothing beyond SetValue, so it behaves like the one-line properties
        /// around it.
        /// </summary>
        public bool IsAPassword
        {
            get { return (bool)GetValue(IsAPasswordProperty); }
            set
            {
                SetValue(IsAPasswordProperty, value);
            }
        }

        public static readonly BindableProperty IsAPasswordProperty =
            BindableProperty.Create(propertyName: nameof(IsAPassword), returnType: typeof(bool), declaringType: typeof(ExtendedEntry), defaultValue: false, defaultBindingMode: BindingMode.OneWay);

        public bool DecaleText { get { return (bool)GetValue(DecaleTextProperty); } set { SetValue(DecaleTextProperty, value); } }
        public static readonly BindableProperty DecaleTextProperty =
            BindableProperty.Create(propertyName: nameof(DecaleText), returnType: typeof(bool), declaringType: typeof(ExtendedEntry), defaultValue: false, defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// FontName and FriendlyFontName default to string.Empty rather than null.
        /// </summary>
        public string FontName { get { return (string)GetValue(FontNameProperty); } set { SetValue(FontNameProperty, value); } }
        public static readonly BindableProperty FontNameProperty =
            BindableProperty.Create(propertyName: nameof(FontName), returnType: typeof(string), declaringType: typeof(ExtendedEntry), defaultValue: string.Empty, defaultBindingMode: BindingMode.OneWay);

        public string FriendlyFontName { get { return (string)GetValue(FriendlyFontNameProperty); } set { SetValue(FriendlyFontNameProperty, value); } }
        public static readonly BindableProperty FriendlyFontNameProperty =
            BindableProperty.Create(propertyName: nameof(FriendlyFontName), returnType: typeof(string), declaringType: typeof(ExtendedEntry), defaultValue: string.Empty, defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// Two-way by default, so a change made on the control is also pushed back to a bound
        /// source.
        /// </summary>
        public bool IsNoSuggestions { get { return (bool)GetValue(IsNoSuggestionsProperty); } set { SetValue(IsNoSuggestionsProperty, value); } }
        public static readonly BindableProperty IsNoSuggestionsProperty =
            BindableProperty.Create(propertyName: nameof(IsNoSuggestions), returnType: typeof(bool), declaringType: typeof(ExtendedEntry), defaultValue: false, defaultBindingMode: BindingMode.TwoWay);
    }
}
