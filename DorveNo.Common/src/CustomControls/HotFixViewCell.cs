using Xamarin.Forms;

namespace DorveNo.Common.CustomControls
{
    /// <summary>
    /// Base cell of the list cells that set their content in OnBindingContextChanged.
    /// </summary>
    public class HotFixViewCell : ViewCell
    {
    }
}
