/*
 * Configuration section for the accessibility page, held by WhiteLabelSettings.accessibility:
 * background and text colours as strings, three icons, and title, body and checkbox texts.
 */
namespace DorveNo.Common.Classes
{
    public class AccessibilityPage
    {
        public string backgroundColor { get; set; }

        public string textColor { get; set; }

        public Icon icon { get; set; }

        public Icon uncheckedIcon { get; set; }

        public Icon checkedIcon { get; set; }

        public MultiLangualText title { get; set; }

        public MultiLangualText accessibilityText { get; set; }

        public MultiLangualText accessibilityCheckBox { get; set; }
    }
}
