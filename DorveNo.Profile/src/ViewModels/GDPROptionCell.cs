/*
 * Wraps one GDPROption for binding, so that the option's accepted state raises change
 * notifications and is also written back to the option. It also records whether the option's help
 * page has been seen.
 */
using MobileFabric.Infrastructure.Classes;
using DorveNo.Common.Classes;

namespace DorveNo.Profile.ViewModels
{
    public class GDPROptionCell : NotifyPropertyChangedViewModel
    {


        public GDPROptionCell(GDPROption option, bool isAccepted = false)
        {
            GDPROption = option;
            IsAccepted = isAccepted;
        }

        public GDPROption GDPROption { get; set; }

        bool _isAccepted;
        public bool IsAccepted
        {
            get => _isAccepted;
            set
            {
                SetField(ref _isAccepted, value, nameof(IsAccepted));
                // The wrapped option is kept in step with the cell, so code that reads GDPROption
                // directly sees the same value.
                GDPROption.isAccepted = value;
            }
        }
        
        public bool isHelpSeen { get; set; }
    }
}
