using System;namespace DorveNo.Common.Interfaces
{
	/// <summary>
	/// Used to deep link something from another apps
	/// </summary>
	public interface IDeepLinking
	{
		/// <summary>
		/// The raise method takes a result, but the event itself passes only plain EventArgs.
		/// </summary>
		event EventHandler ItsMeEvent;
		void RaiseItsMeEvent(bool result);
	}
}
