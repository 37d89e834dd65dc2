/*
 * Three-state selection; NotSelected is value 0 and so the default.
 */
using Xamarin.Forms;


namespace DorveNo.Common.CustomControls
{
    public enum ToggleValues
    {
        NotSelected,
        LeftSelected,
        RightSelected,
    }
}
