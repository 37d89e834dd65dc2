using Xamarin.Forms;

namespace DorveNo.Common.CustomControls
{
    /// <summary>
    /// Base page of the module pages; each subclass implements IView itself.
    /// </summary>
    public class GenericPage : ContentPage
    {
        public GenericPage() : base()
        {
        }

        /// <summary>
        /// False hides the back button of the navigation bar (modal pages have no back menu).
        /// </summary>
        public bool HasBackMenu
        {
            get { return NavigationPage.GetHasBackButton(this); }
            set { NavigationPage.SetHasBackButton(this, value); }
        }

        public void SetHasNavigationBar(bool value)
        {
            NavigationPage.SetHasNavigationBar(this, value);
        }
    }
}
