/*
 * Selectable app skin with id, name and source; IsSelected is UI state routed through SetField and
 * kept out of JSON.
 */
using MobileFabric.Infrastructure.Classes;
using Newtonsoft.Json;
using System;

namespace DorveNo.DataTransferObjects.DTO
{
    public class Skin: NotifyPropertyChangedViewModel
    {
        public Int64 Id { get; set; }
        public String Name { get; set; }
        public String Source { get; set; }
        [JsonIgnore]
        private Boolean _isSelected;
		[JsonIgnore]
        public Boolean IsSelected { get => _isSelected; set => SetField(ref _isSelected, value); }
    }
}
