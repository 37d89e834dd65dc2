/*
 * Declares a three-member enum, PhoneNumber, Occupant and Location, with no explicit values, so
 * the members take the default values 0, 1 and 2 in that order.
 */
using System.Timers;
using DorveNo.Assistance.Views;
using MobileFabric.Communication.Classes;
using MobileFabric.Infrastructure.Interfaces;
using Microsoft.Practices.Unity;
using MobileFabric.Infrastructure.Classes;
using Newtonsoft.Json;
using DorveNo.Common.Classes;
using DorveNo.Common.Helpers;
using DorveNo.Common.Interfaces;
using Xamarin.Essentials;
using Xamarin.Forms;
using DorveNo.DataTransferObjects.DTO;
using DorveNo.Operations.Assistance;

namespace DorveNo.Assistance.ViewModels
{
    public enum EditEntryType
    {
        PhoneNumber,
        Occupant,
        Location
    }
}
