/*
 * Code-behind for a popup view that loads its XAML, then from a background task delays 250 ms and
 * hands entry.Focus() to the main thread so the entry receives focus.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;

namespace DorveNo.Assistance.UserControl
{
    public partial class EditStringPopup : ContentView
    {
        public EditStringPopup()
        {
            InitializeComponent();
            
            Task.Run(async () =>
            {
                await Task.Delay(250);
                Device.BeginInvokeOnMainThread(() =>
                {
                    // on main thread
                    entry.Focus();
                });
            });
        }
    }
}
