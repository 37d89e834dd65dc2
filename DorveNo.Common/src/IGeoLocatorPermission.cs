using System;namespace DorveNo.Common.Services
{
	/// <summary>
	/// Used to automatically display native location permission request popup when this service is in use.
	/// Take care of stopping the Location Service before deactivating this Service.
	/// </summary>
	public interface IGeoLocatorPermission
	{
		/// <summary>
		/// Raised when the permission request finishes, whatever the user chose.
		/// </summary>
		event EventHandler AskPermissionCompleted;
		void CheckAndAskGeoLocationPermission();
		/// <summary>
		/// Opens the system settings so the user can grant a permission they refused.
		/// </summary>
		void RedirectToSettings();
	}
}
