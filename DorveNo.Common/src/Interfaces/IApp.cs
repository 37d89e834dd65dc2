using System;using MobileFabric.Infrastructure.Classes;
namespace DorveNo.Common.Interfaces
{
	/// <summary>
	/// Used when another View should update the content of our App (ex.: from the MasterDetail).
	/// </summary>
	public interface IApp
	{
		/// <summary>
		/// Raised so the app can jump straight to the trip; the handler carries no trip data.
		/// </summary>
		event EventHandler TripStartsSoonGoToTrip;
		event EventHandler MasterDetailReady;
		void RaiseMasterDetailReady();
	}

}
