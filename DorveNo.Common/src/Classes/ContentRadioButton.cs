/*
 * Radio-button item with a title and a selection flag; these auto-property setters raise no change
 * notification.
 */
using MobileFabric.Infrastructure.Classes;

namespace DorveNo.Common.Classes
{
    public class ContentRadioButton : NotifyPropertyChangedViewModel
    {
        public string Title { get; set; }
        public bool IsSelected { get; set; }
    }
}
