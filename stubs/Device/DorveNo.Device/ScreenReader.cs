// What the phone's screen shows, as text: the visible page (through modal stack, NavigationPage,
// MasterDetailPage/FlyoutPage and TabbedPage), its title, and the texts of its visible labels, entries, buttons and list rows.
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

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

        static void Walk(Element element, List<string> lines, int depth)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return;
            var indent = new string(' ', depth * 2);
            switch (element)
            {
                case Label label:
                    var text = label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;
                    if (!string.IsNullOrEmpty(text)) lines.Add($"{indent}Label: {text}");
                    return;
                case Entry entry:
                    lines.Add($"{indent}Entry: [{entry.Placeholder}] {(entry.IsPassword && !string.IsNullOrEmpty(entry.Text) ? "****" : entry.Text)}");
                    return;
                case Editor editor:
                    lines.Add($"{indent}Editor: [{editor.Placeholder}] {editor.Text}");
                    return;
                case Button button:
                    lines.Add($"{indent}Button: {button.Text}");
                    return;
                case ListView list:
                    foreach (var cell in list.TemplatedItems)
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
