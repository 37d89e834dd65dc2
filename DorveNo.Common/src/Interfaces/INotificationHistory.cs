/*
 * Contract for loading notification history asynchronously as DTOs, plus two settable
 * Xamarin.Forms icon image sources.
 */
using System.Collections.Generic;using System.Threading.Tasks;using DorveNo.DataTransferObjects.DTO;using Xamarin.Forms;

namespace DorveNo.Common.Interfaces
{
	public interface INotificationHistory
	{
		Task<List<NotificationHistoryDTO>> GetNotificationHistory();

		ImageSource NotificationIcon { get; set; }

		ImageSource SynevelIcon { get; set; }
	}
}
