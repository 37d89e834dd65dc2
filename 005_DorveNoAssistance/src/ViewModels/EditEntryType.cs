using System.Timers;
using DorveNo.Assistance.Classes;
using DorveNo.Assistance.Views;
using MobileFabric.Communication.Classes;
using MobileFabric.Infrastructure.Interfaces;
using Microsoft.Practices.Unity;
using MobileFabric.Infrastructure.Classes;
using MobileFabric.Infrastructure.UI;
using Newtonsoft.Json;
using DorveNo.Common.Classes;
using DorveNo.Common.Helpers;
using DorveNo.Common.Interfaces;
using MobileFabric.Resources;
using Xamarin.Essentials;
using Xamarin.Forms;
using DorveNo.DataTransferObjects.DTO;
using DorveNo.DataTransferObjects.DTO.WhiteLabelSettings;
using DorveNo.Operations.Assistance;

namespace DorveNo.Assistance.ViewModels
{
    /// <summary>
    /// Selects which request field an edit popup changes: the phone number, the occupants, or the
    /// location.
    /// </summary>
    public enum EditEntryType
    {
        PhoneNumber,
        Occupant,
        Location
    }
}
