// What the phone's screen shows, as text: the visible page (through modal stack, NavigationPage,
// MasterDetailPage/FlyoutPage and TabbedPage), its title, and what it shows: labels, text inputs, buttons, radio buttons,
// switches, check boxes, pickers, web pages' URLs, maps with their pins, and list rows (a grouped list's headers and rows).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TK.CustomMap;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace DorveNo.Phone
{
    public static class ScreenReader
    {
        public static Page VisiblePage(Page page = null)
        {
            if (DeviceSetup.Ui != null && !DeviceSetup.Ui.IsCurrent)
                return DeviceSetup.RunOnUi(() => VisiblePage(page)).GetAwaiter().GetResult();
            page = page ?? Application.Current?.MainPage;
            var modal = page?.Navigation.ModalStack.LastOrDefault();
            if (modal != null && modal != page)
                page = modal;
            while (true)
            {
                Page next = null;
                if (page is NavigationPage navigation)
                    next = navigation.CurrentPage;
                else if (page is MasterDetailPage masterDetail)
                    next = masterDetail.IsPresented || masterDetail.Detail == null ? masterDetail.Master : masterDetail.Detail;
                else if (page is FlyoutPage flyout)
                    next = flyout.IsPresented || flyout.Detail == null ? flyout.Flyout : flyout.Detail;
                else if (page is TabbedPage tabbed)
                    next = tabbed.CurrentPage;
                else if (page is CarouselPage carousel)
                    next = carousel.CurrentPage;
                if (next == null || next == page)
                    return page;
                page = next;
            }
        }

        // Safe from any thread: the screen is read on the UI thread.
        public static IReadOnlyList<string> Lines(Page page = null)
        {
            if (DeviceSetup.Ui != null && !DeviceSetup.Ui.IsCurrent)
                return DeviceSetup.RunOnUi(() => Lines(page)).GetAwaiter().GetResult();
            var lines = new List<string>();
            var visible = VisiblePage(page);
            if (visible == null)
            {
                lines.Add("(no page)");
                return lines;
            }
            lines.Add($"Page: {visible.GetType().FullName}" + (string.IsNullOrEmpty(visible.Title) ? "" : $"  Title: {visible.Title}"));
            Walk(visible, lines, 1);
            return lines;
        }

        public static string Read(Page page = null) => string.Join(Environment.NewLine, Lines(page));

        public static void Print(Page page = null) => Console.WriteLine(Read(page));

        // Shown: visible and not moved off the screen (a popup waiting below the screen to slide in).
        public static bool Shows(VisualElement visual) =>
            visual.IsVisible && visual.TranslationY < Device.Info.ScaledScreenSize.Height && visual.TranslationX < Device.Info.ScaledScreenSize.Width;

        // A list's cells as the phone lays them out: each group's header followed by its rows.
        public static IEnumerable<Cell> Cells(ListView list)
        {
            if (!list.IsGroupingEnabled)
                return list.TemplatedItems.ToArray();
            return Enumerable.Range(0, list.TemplatedItems.Count).SelectMany(i =>
            {
                var group = ((ITemplatedItemsList<Cell>)list.TemplatedItems).GetGroup(i);
                return new[] { group.HeaderContent }.Where(h => h != null).Concat(group);
            }).ToArray();
        }

        // What a finger or a reader knows a control by: its text, else (buttons and images) its AutomationId or image file.
        public static string Name(Element element)
        {
            switch (element)
            {
                case Label label: return label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;
                case Button button: return !string.IsNullOrEmpty(button.Text) ? button.Text : button.AutomationId ?? ImageName(button.ImageSource) ?? "";
                case Image image: return image.AutomationId ?? ImageName(image.Source);
                case TextCell cell: return cell.Text;
                case RadioButton radio: return radio.Content?.ToString();
                case Switch _: return "switch";
                case CheckBox _: return "checkbox";
                default: return null;
            }
        }

        static string ImageName(ImageSource source) => (source as FileImageSource)?.File ?? (source as UriImageSource)?.Uri?.Segments.LastOrDefault();

        static string Place(Position p) => string.Format(CultureInfo.InvariantCulture, "({0:0.#####}, {1:0.#####})", p.Latitude, p.Longitude);

        static void Walk(Element element, List<string> lines, int depth)
        {
            if (element is VisualElement visual && !Shows(visual))
                return;
            var indent = new string(' ', depth * 2);
            switch (element)
            {
                case Label label:
                    var text = Name(label);
                    if (!string.IsNullOrEmpty(text)) lines.Add($"{indent}Label: {text}");
                    return;
                case Entry entry:
                    lines.Add($"{indent}Entry: [{entry.Placeholder}] {(entry.IsPassword && !string.IsNullOrEmpty(entry.Text) ? "****" : entry.Text)}");
                    return;
                case Editor editor:
                    lines.Add($"{indent}Editor: [{editor.Placeholder}] {editor.Text}");
                    return;
                case Button button:
                    lines.Add($"{indent}Button: {Name(button)}");
                    return;
                case RadioButton radio:
                    lines.Add($"{indent}RadioButton: {(radio.IsChecked ? "(x)" : "( )")} {Name(radio)}");
                    return;
                case Switch toggle:
                    lines.Add($"{indent}Switch: {(toggle.IsToggled ? "on" : "off")}");
                    return;
                case CheckBox check:
                    lines.Add($"{indent}CheckBox: {(check.IsChecked ? "[x]" : "[ ]")}");
                    return;
                case Picker picker:
                    lines.Add($"{indent}Picker: [{picker.Title}] {(picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "")}");
                    return;
                case WebView web:
                    lines.Add($"{indent}WebView: " + (web.Source is UrlWebViewSource url ? url.Url : web.Source is HtmlWebViewSource html ? "html " + html.BaseUrl : ""));
                    return;
                case TKCustomMap map:
                    lines.Add($"{indent}Map: centre {Place(map.MapCenter)}");
                    foreach (var pin in (map.CustomPins ?? Enumerable.Empty<TKCustomMapPin>()).Where(p => p.IsVisible).ToArray())
                        lines.Add($"{indent}  Pin: {new[] { pin.Title, pin.ID, ImageName(pin.Image) }.FirstOrDefault(l => !string.IsNullOrEmpty(l))} {Place(pin.Position)}");
                    return;
                case ListView list:
                    foreach (var cell in Cells(list))
                    {
                        if (cell is TextCell textCell)
                            lines.Add($"{indent}Row: {textCell.Text}" + (string.IsNullOrEmpty(textCell.Detail) ? "" : $" / {textCell.Detail}"));
                        else if (cell is ViewCell viewCell && viewCell.View != null)
                        {
                            lines.Add($"{indent}Row:");
                            Walk(viewCell.View, lines, depth + 1);
                        }
                    }
                    return;
            }
            foreach (var child in ((IElementController)element).LogicalChildren.ToArray())
                Walk(child, lines, depth);
        }
    }
}
