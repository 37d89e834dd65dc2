/*
 * Internal enum of three named values, AddVehicle, Brands and Models, usable only within this
 * assembly.
 */
using DorveNo.Common;
using DorveNo.DataTransferObjects;
using Xamarin.Forms;

namespace DorveNo.Vehicles.ViewModels
{
    enum ViewDisplayed
    {
        AddVehicle,
        Brands,
        Models
    }
}
