namespace DorveNo.Common.Services
{
	/// <summary>
	/// Service to contain platform specific implementation such as getting version number, build number, device unique id (UIDevice.CurrentDevice.IdentifierForVendor.AsString() for iOS)
	/// </summary>
	public interface IPlatformSpecificUtils
	{
		string GetVersion();
		string GetVersionNumber();
		/// <summary>
		/// Gives an id for this device, read from the platform.
		/// </summary>
		string GetDeviceId();
		void TriggerLocalNotification();
	}
}
