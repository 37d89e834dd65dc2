// The phone head: `DorveNo.Host <edition 0|1> [white label name or number] [-i]`. Sets up the phone stand-in,
// creates the real App as a platform head would, waits for the start to settle and prints the screen and the dialogs.
// With -i it then reads commands from stdin: tap <text>, type <entry index> <text>, back, menu, show, quit.
using System;
using System.Collections.Generic;
using System.Linq;
using DorveNo.Common.Enums;
using DorveNo.Phone;
using Xamarin.Forms;

namespace DorveNo.Host
{
    public static class Program
    {
        static int _dialogsShown, _errorsShown;

        public static int Main(string[] args)
        {
            var edition = args.Length > 0 ? int.Parse(args[0]) : 0;
            var whiteLabel = WhiteLabelIdentifiers.Touring;
            if (args.Length > 1 && !args[1].StartsWith("-") && !Enum.TryParse(args[1], true, out whiteLabel))
            {
                Console.Error.WriteLine("Unknown white label " + args[1] + "; one of " + string.Join(", ", Enum.GetNames(typeof(WhiteLabelIdentifiers))));
                return 2;
            }
            var interactive = args.Contains("-i");
            var wait = TimeSpan.FromSeconds(int.Parse(Environment.GetEnvironmentVariable("DORVENO_WAIT_SECONDS") ?? "60"));
            DeviceSetup.Init();
            if (interactive) Dialogs.Answerer = Ask;
            Console.WriteLine($"Starting edition {edition}, white label {whiteLabel}");
            var app = DeviceSetup.RunOnUi(() => new App(edition, null, whiteLabel)).GetAwaiter().GetResult();
            DeviceSetup.LoadApplication(app);
            Settle(wait);
            Show();
            while (interactive && !DeviceSetup.QuitRequested)
            {
                Console.Write("> ");
                var line = Console.ReadLine();
                if (line == null || line.Trim() == "quit") break;
                var parts = line.Trim().Split(' ', 2);
                var rest = parts.Length > 1 ? parts[1] : "";
                try
                {
                    switch (parts[0])
                    {
                        case "tap": DeviceSetup.RunOnUi(() => Tap(rest)).GetAwaiter().GetResult(); break;
                        case "type": DeviceSetup.RunOnUi(() => Type(rest)).GetAwaiter().GetResult(); break;
                        case "back": DeviceSetup.PressBack(); break;
                        case "menu": DeviceSetup.RunOnUi(Menu).GetAwaiter().GetResult(); break;
                        case "show": case "": break;
                        default: Console.WriteLine("Commands: tap <text>, type <entry index> <text>, back, menu, show, quit"); continue;
                    }
                }
                catch (Exception e) { Console.WriteLine("! " + e.Message); }
                Settle(wait);
                Show();
            }
            return DeviceSetup.Errors.Count == 0 ? 0 : 1;
        }

        static void Settle(TimeSpan wait)
        {
            if (!DeviceSetup.WaitIdle(wait, TimeSpan.FromMilliseconds(500)))
                Console.WriteLine($"(still busy after {wait.TotalSeconds} s)");
        }

        static void Show()
        {
            Console.WriteLine(ScreenReader.Read());
            foreach (var dialog in Dialogs.Shown.Skip(_dialogsShown))
                Console.WriteLine("Dialog: " + dialog);
            _dialogsShown = Dialogs.Shown.Count;
            foreach (var error in DeviceSetup.Errors.Skip(_errorsShown))
                Console.WriteLine("Error: " + error.GetType().Name + ": " + error.Message);
            _errorsShown = DeviceSetup.Errors.Count;
        }

        // A dialog waits for the user: its buttons are listed and the next input line is the answer.
        static string Ask(ShownDialog dialog)
        {
            Console.WriteLine($"Dialog \"{dialog.Title}\": {dialog.Message}  [{string.Join("|", dialog.Buttons)}]");
            Console.Write("answer> ");
            var answer = Console.ReadLine()?.Trim();
            return dialog.Buttons.FirstOrDefault(b => string.Equals(b, answer, StringComparison.OrdinalIgnoreCase)) ?? dialog.Cancel;
        }

        // Taps the first visible button, label or element (by text or AutomationId) that has a click or tap handler.
        static void Tap(string text)
        {
            var target = Visible(ScreenReader.VisiblePage()).FirstOrDefault(e => Matches(e, text))
                         ?? throw new InvalidOperationException("nothing shows " + text);
            for (var element = target; element != null; element = element.Parent)
            {
                if (element is Button button) { button.SendClicked(); return; }
                var tap = (element as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                if (tap != null) { tap.SendTapped((View)element); return; }
                if (element.Parent is ListView list && element is Cell cell) { list.NotifyRowTapped(list.TemplatedItems.GetGlobalIndexOfItem(cell.BindingContext), cell); return; }
            }
            throw new InvalidOperationException(text + " cannot be tapped");
        }

        static bool Matches(Element e, string text) =>
            string.Equals(e.AutomationId, text, StringComparison.OrdinalIgnoreCase)
            || string.Equals((e as Button)?.Text ?? (e as Label)?.Text, text, StringComparison.OrdinalIgnoreCase);

        static void Type(string rest)
        {
            var parts = rest.Split(' ', 2);
            var entry = Visible(ScreenReader.VisiblePage()).OfType<Entry>().ElementAt(int.Parse(parts[0]));
            entry.Text = parts.Length > 1 ? parts[1] : "";
            entry.SendCompleted();
        }

        static void Menu()
        {
            var page = Application.Current.MainPage;
            while (page is NavigationPage navigation) page = navigation.CurrentPage;
            if (page is MasterDetailPage masterDetail) masterDetail.IsPresented = !masterDetail.IsPresented;
        }

        static IEnumerable<Element> Visible(Element element)
        {
            if (element is VisualElement visual && !visual.IsVisible) yield break;
            yield return element;
            var children = element is ListView list ? list.TemplatedItems.Cast<Element>() : ((IElementController)element).LogicalChildren;
            foreach (var found in children.ToArray().SelectMany(Visible))
                yield return found;
        }
    }
}
