/*
 * Wraps one GDPROption for the consent list, with a bindable acceptance flag copied into the
 * option's isAccepted on every set, construction included; isHelpSeen raises no change
 * notification.
 */
using MobileFabric.Infrastructure.Classes;
using DorveNo.Common.Classes;

namespace DorveNo.Onboarding.ViewModels
{
	public class GDPROptionCell : NotifyPropertyChangedViewModel
	{
		private bool _isAccepted;

		public GDPROptionCell(GDPROption option, bool isAccepted = false)
		{
			GDPROption = option;
			IsAccepted = isAccepted;
		}

		public GDPROption GDPROption { get; set; }

		public bool isHelpSeen { get; set; } = false;

		public bool IsAccepted
		{
			get => _isAccepted;
			set
			{
				SetField(ref _isAccepted, value);
				GDPROption.isAccepted = value;
			}
		}
	}
}
