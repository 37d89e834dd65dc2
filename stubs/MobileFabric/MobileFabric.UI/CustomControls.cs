// Stands in for the framework's custom controls: plain Xamarin.Forms pages and views.
using System;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace MobileFabric.UI.CustomControls
{
    public class ContentPageExtended : ContentPage
    {
    }

    // Starts with an empty Detail page, which a subclass replaces: Xamarin.Forms refuses a master/detail page without one.
    public class MasterDetailPageExtended : MasterDetailPage
    {
        public MasterDetailPageExtended()
        {
            Detail = new ContentPage();
        }
    }

    // The menu page of a master/detail page, which Xamarin.Forms requires to have a title.
    public class SlidingContentPanel : ContentPage
    {
        public SlidingContentPanel()
        {
            Title = "Menu";
        }
    }

    // A tappable container that runs Command on tap.
    public class FeedbackButton : ContentView
    {
        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(FeedbackButton));

        public FeedbackButton()
        {
            GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    if (Command != null && Command.CanExecute(null))
                        Command.Execute(null);
                })
            });
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }
    }

    // A container that reports single taps and left/right swipes.
    public class SwipableView : ContentView
    {
        public event EventHandler SingleTap;
        public event EventHandler SwipedLeft;
        public event EventHandler SwipedRight;

        public SwipableView()
        {
            var tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) => SingleTap?.Invoke(this, EventArgs.Empty);
            var left = new SwipeGestureRecognizer { Direction = SwipeDirection.Left };
            left.Swiped += (s, e) => SwipedLeft?.Invoke(this, EventArgs.Empty);
            var right = new SwipeGestureRecognizer { Direction = SwipeDirection.Right };
            right.Swiped += (s, e) => SwipedRight?.Invoke(this, EventArgs.Empty);
            GestureRecognizers.Add(tap);
            GestureRecognizers.Add(left);
            GestureRecognizers.Add(right);
        }
    }

    // A horizontally scrolling strip of views.
    public class CarouselLayout : ScrollView
    {
        public CarouselLayout()
        {
            Orientation = ScrollOrientation.Horizontal;
            Content = new StackLayout { Orientation = StackOrientation.Horizontal };
        }
    }

    // Lays its children out left to right, wrapping to a new line when the width is used up.
    public class WrapPanel : Layout<View>
    {
        private const double Spacing = 6;

        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            Size size = Arrange(widthConstraint, null);
            return new SizeRequest(size);
        }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            Arrange(width, new Point(x, y));
        }

        private Size Arrange(double width, Point? origin)
        {
            double lineX = 0, lineY = 0, lineHeight = 0, usedWidth = 0;
            foreach (var child in Children.Where(c => c.IsVisible))
            {
                var request = child.Measure(width, double.PositiveInfinity).Request;
                if (lineX > 0 && lineX + request.Width > width)
                {
                    lineX = 0;
                    lineY += lineHeight + Spacing;
                    lineHeight = 0;
                }
                if (origin.HasValue)
                    LayoutChildIntoBoundingRegion(child, new Rectangle(origin.Value.X + lineX, origin.Value.Y + lineY, request.Width, request.Height));
                lineX += request.Width + Spacing;
                lineHeight = Math.Max(lineHeight, request.Height);
                usedWidth = Math.Max(usedWidth, lineX - Spacing);
            }
            return new Size(usedWidth, lineY + lineHeight);
        }
    }
}
