using Xamarin.Forms;

namespace DorveNo.Assistance.UserControl
{
    /// <summary>
    /// The minus button of an occupant counter (MainPage's NbrAdult / NbrChildren): the page turns
    /// it off at the counter's floor through Enabled as well as IsEnabled.
    /// </summary>
    public class CounterButton : Button
    {
        public bool Enabled
        {
            get { return IsEnabled; }
            set { IsEnabled = value; }
        }
    }
}
