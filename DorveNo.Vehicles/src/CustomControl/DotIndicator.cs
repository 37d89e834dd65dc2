using Xamarin.Forms;

namespace DorveNo.Vehicles.CustomControl
{
    /// <summary>
    /// One dot of the scan popup's page indicator; DotColor is the colour it is drawn in.
    /// </summary>
    public class DotIndicator : BoxView
    {
        public Color DotColor
        {
            get => Color;
            set => Color = value;
        }
    }
}
