// Stands in for CarouselView.FormsPlugin's CarouselViewControl (not served). Nothing is drawn or swiped; the shown
// page is Position, which SetCurrentPage moves, kept within the items.
using System.Collections;
using System.Linq;
using Xamarin.Forms;

namespace CarouselView.FormsPlugin.Abstractions
{
    public enum Orientation
    {
        Horizontal,
        Vertical
    }

    public class CarouselViewControl : View
    {
        public static readonly BindableProperty PositionProperty = BindableProperty.Create(
            nameof(Position), typeof(int), typeof(CarouselViewControl), 0, BindingMode.TwoWay);

        public int Position
        {
            get => (int)GetValue(PositionProperty);
            set => SetValue(PositionProperty, value);
        }

        /// <summary>
        /// Here and below these are plain properties, unlike the plugin's bindable ones, so a XAML
        /// binding on them fails.
        /// </summary>
        public IEnumerable ItemsSource { get; set; }
        public DataTemplate ItemTemplate { get; set; }
        public Orientation Orientation { get; set; }
        public bool ShowIndicators { get; set; }
        public Color PageIndicatorTintColor { get; set; }
        public Color CurrentPageIndicatorTintColor { get; set; }
        public Color InterPageSpacingColor { get; set; }

        public void SetCurrentPage(int position)
        {
            int count = ItemsSource?.Cast<object>().Count() ?? 0;
            if (position >= 0 && position < count)
                Position = position;
        }
    }
}
