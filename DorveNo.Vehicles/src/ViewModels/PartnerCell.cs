using MobileFabric.Infrastructure.Classes;
using DorveNo.Common.Classes;

namespace DorveNo.Vehicles.ViewModels
{
    /// <summary>
    /// Bindable row for a partner that raises change notifications for its id, selection state and
    /// map icon through SetField. Name is a plain auto-property, so setting it after binding does
    /// not update the UI.
    /// </summary>
    public class PartnerCell : NotifyPropertyChangedViewModel
    {
        private int _partnerId;
        private bool _isSelected;
        private Icon _mapIcon;

        public PartnerCell(int partnerId, bool isSelected, Icon mapIcon)
        {
            // The constructor goes through the property setters, so initial values take the same
            // SetField path as later changes.
            PartnerId = partnerId;
            IsSelected = isSelected;
            MapIcon = mapIcon;
        }

        public int PartnerId {
            get => _partnerId;
            set => SetField(ref _partnerId, value);
        }

        public bool IsSelected {
            get => _isSelected;
            set => SetField(ref _isSelected, value);
        }

        public Icon MapIcon {
            get => _mapIcon;
            set => SetField(ref _mapIcon, value);
        }

        public string Name { get; set; }
    }
}
