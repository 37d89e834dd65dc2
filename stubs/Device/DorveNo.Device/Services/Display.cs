// Stands in for the phone's IDisplay and the framework's IScreenSizeService: an Android phone of 1080x1920 pixels
// at density 3 (480 dpi), 360x640 units.
using DorveNo.Common.Services;
using MobileFabric.UI.Services;
using Xamarin.Forms;

namespace DorveNo.Phone.Services
{
    public sealed class Display : IDisplay, IScreenSizeService
    {
        public bool isIPhone4 => false;
        public bool isIPhone5 => false;
        public bool isIPhoneX => false;
        public bool isiPad => false;
        public int Height => (int)Device.Info.PixelScreenSize.Height;
        public int Width => (int)Device.Info.PixelScreenSize.Width;
        public double Xdpi => 160 * Device.Info.ScalingFactor;
        public double Ydpi => 160 * Device.Info.ScalingFactor;
        public double AndroidDensity => Device.Info.ScalingFactor;

        public double WidthRequestInInches(double inches) => inches * Xdpi / AndroidDensity;

        public double HeightRequestInInches(double inches) => inches * Ydpi / AndroidDensity;

        public Size GetScreenSize() => Device.Info.ScaledScreenSize;
    }
}
