// Stands in for the framework's UI library: its start-up call and screen-size service contract.
using Xamarin.Forms;

namespace MobileFabric.UI
{
    public static class XForms
    {
        // The library has no renderers or effects of its own to set up here.
        public static void Init()
        {
        }
    }
}

namespace MobileFabric.UI.Services
{
    public interface IScreenSizeService
    {
        Size GetScreenSize();
    }
}
