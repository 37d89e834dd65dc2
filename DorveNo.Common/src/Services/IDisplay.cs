/*
 * Device screen facts: device-model flags, height and width, dpi, Android density, and layout
 * sizes from a length in inches.
 */
namespace DorveNo.Common.Services
{
	public interface IDisplay
	{
		bool isIPhone4 { get; }
		bool isIPhone5 { get; }
		bool isIPhoneX { get; }
		bool isiPad { get; }
		int Height { get; }
		int Width { get; }
		double Xdpi { get; }
		double Ydpi { get; }
		double AndroidDensity { get; }
		double WidthRequestInInches(double inches);
		double HeightRequestInInches(double inches);
	}
}
