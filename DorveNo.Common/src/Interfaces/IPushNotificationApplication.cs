/*
 * Application-side push notification contract: a subscription-request event with its raise method,
 * plus acting on and redirecting after a notification from its parameters.
 */
using System;using System.Threading.Tasks;using DorveNo.Common.Classes;

namespace DorveNo.Common.Interfaces
{
	public interface IPushNotificationApplication

	{
		event EventHandler PushNotificationSubscriptionRequested;
		void RaisePushNotificationSubscriptionRequest();

		void TakeActionAfterPushNotif(NotificationParameters parameters);

		Task RedirectAfterPushNotifClick(NotificationParameters parameters, bool mustWait);
	}
}
