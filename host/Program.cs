// The phone head: `DorveNo.Host <edition 0|1> [white label name or number] [-i]`. Sets up the phone stand-in,
// creates the real App as a platform head would (from a tapped push when DORVENO_PUSH is "<type> <id>"), answers its
// push subscriptions with the phone's token, waits for the start to settle and prints the screen and the dialogs.
// With -i it then reads commands from stdin (Help); a dialog takes the next input line as its answer.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using DorveNo.Common.Classes;
using DorveNo.Common.Enums;
using DorveNo.Phone;
using DorveNo.Phone.Services;
using MobileFabric.Infrastructure.Classes;
using Xamarin.Forms;
using Button = Xamarin.Forms.Button;
using CheckBox = Xamarin.Forms.CheckBox;
using RadioButton = Xamarin.Forms.RadioButton;
using Switch = Xamarin.Forms.Switch;

namespace DorveNo.Host
{
    public static class Program
    {
        const string Help = "Commands: tap <text> [#n], type <input index> <text>, pick <picker index> <item>, back, menu, "
                            + "push <type> <id>, resume, restart, link <uri>, web <url>, show, quit";
        static readonly object Out = new object();
        static readonly BlockingCollection<string> Answers = new BlockingCollection<string>();
        static volatile ShownDialog _waiting;
        static int _dialogsShown, _errorsShown, _calls;
        static App _app;
        static Task _command;
        static Action _start;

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
            CountServiceCalls();
            if (interactive) Dialogs.Answerer = Ask;
            Console.WriteLine($"Starting edition {edition}, white label {whiteLabel}");
            _start = () => Start(edition, whiteLabel);
            _command = Task.Run(_start);
            Settle(wait);
            Show();
            while (interactive && !DeviceSetup.QuitRequested)
            {
                if (_waiting == null) Console.Write("> ");
                var line = Console.ReadLine()?.Trim();
                if (line == null) break;
                if (_waiting != null)
                {
                    _waiting = null;
                    Answers.Add(line);
                }
                else if (line == "quit") break;
                else if (!Run(line))
                {
                    Console.WriteLine(Help);
                    continue;
                }
                Settle(wait);
                Show();
            }
            return DeviceSetup.Errors.Count == 0 ? 0 : 1;
        }

        static void Start(int edition, WhiteLabelIdentifiers whiteLabel)
        {
            var push = Environment.GetEnvironmentVariable("DORVENO_PUSH");
            _app = DeviceSetup.RunOnUi(() => new App(edition, string.IsNullOrEmpty(push) ? null : Notification(push), whiteLabel)).GetAwaiter().GetResult();
            // Asked to subscribe, the platform registers the phone and hands its token to the app.
            _app.PushNotificationSubscriptionRequested += (s, e) =>
            {
                App.SaveNotificationToken(PlatformUtils.GetPushToken());
                App.TryToSendNotificationToken();
            };
            DeviceSetup.LoadApplication(_app);
        }

        // Starts a command; false for an unknown one.
        static bool Run(string line)
        {
            var parts = line.Split(' ', 2);
            var rest = parts.Length > 1 ? parts[1].Trim() : "";
            switch (parts[0])
            {
                case "tap": _command = DeviceSetup.RunOnUi(() => Tap(rest)); break;
                case "type": _command = Task.Run(() => Type(rest)); break;
                case "pick": _command = DeviceSetup.RunOnUi(() => Pick(rest)); break;
                case "back": _command = Task.Run(DeviceSetup.PressBack); break;
                case "menu": _command = DeviceSetup.RunOnUi(Menu); break;
                case "push": _command = DeviceSetup.RunOnUi(() => Push(Notification(rest))); break;
                case "resume": _command = Task.Run(() => { DeviceSetup.Sleep(); DeviceSetup.Resume(); }); break;
                case "restart": _command = Task.Run(() => { DeviceSetup.Sleep(); _start(); }); break;
                case "link": _command = DeviceSetup.RunOnUi(() => _app.SendOnAppLinkRequestReceived(new Uri(rest))); break;
                case "web": _command = Task.Run(() => Web(rest)); break;
                case "show": case "": break;
                default: return false;
            }
            return true;
        }

        // Waits until the command is done, the UI is quiet, no service call runs and the app is not busy, for 500 ms in a
        // row; or until a dialog waits for its answer.
        static void Settle(TimeSpan wait)
        {
            var clock = Stopwatch.StartNew();
            var quietSince = TimeSpan.Zero;
            while (_waiting == null && clock.Elapsed - quietSince < TimeSpan.FromMilliseconds(500))
            {
                if (clock.Elapsed > wait)
                {
                    Console.WriteLine($"(still busy after {wait.TotalSeconds} s)");
                    break;
                }
                if (!DeviceSetup.IsIdle || Volatile.Read(ref _calls) > 0 || _command?.IsCompleted == false || MobileFabricApplication.ShellViewModel?.IsBusy == true)
                    quietSince = clock.Elapsed;
                Thread.Sleep(10);
            }
            if (_command?.IsCompleted != true)
                return;
            if (_command.Exception != null)
                Console.WriteLine("! " + _command.Exception.InnerException.Message);
            _command = null;
        }

        // The app's HTTP requests under way.
        static void CountServiceCalls() => ActivitySource.AddActivityListener(new ActivityListener
        {
            ShouldListenTo = source => source.Name == "System.Net.Http",
            Sample = (ref ActivityCreationOptions<ActivityContext> options) => ActivitySamplingResult.PropagationData,
            ActivityStarted = _ => Interlocked.Increment(ref _calls),
            ActivityStopped = _ => Interlocked.Decrement(ref _calls),
        });

        static void Show()
        {
            if (_waiting != null)
                return;
            lock (Out)
            {
                Console.WriteLine(ScreenReader.Read());
                foreach (var dialog in Dialogs.Shown.Skip(_dialogsShown))
                    Console.WriteLine("Dialog: " + dialog);
                _dialogsShown = Dialogs.Shown.Count;
                foreach (var error in DeviceSetup.Errors.Skip(_errorsShown))
                    Console.WriteLine("Error: " + error.GetType().Name + ": " + error.Message);
                _errorsShown = DeviceSetup.Errors.Count;
            }
        }

        // A dialog waits for the user: its buttons are listed and the next input line is the answer.
        static string Ask(ShownDialog dialog)
        {
            _waiting = dialog;
            lock (Out)
            {
                Console.WriteLine($"Dialog \"{dialog.Title}\": {dialog.Message}  [{string.Join("|", dialog.Buttons)}]");
                Console.Write("answer> ");
            }
            var answer = Answers.Take();
            return dialog.Buttons.FirstOrDefault(b => string.Equals(b, answer, StringComparison.OrdinalIgnoreCase)) ?? dialog.Cancel;
        }

        // A push notification as the platform gives it: "<type> <id>".
        static PushNotificationParameters Notification(string text)
        {
            var parts = text.Trim().Split(' ', 2);
            return new PushNotificationParameters { customParamType = parts[0], customParamId = parts.Length > 1 ? parts[1] : null };
        }

        // A tapped push reaches the running app as the platform head hands it on; a push tells the travel content changed,
        // so the next resume reloads it.
        static void Push(PushNotificationParameters push)
        {
            MobileFabricApplication.ShellViewModel.SetApplicationProperty("MustCallHozintWebServicesOnResume", true);
            if (push.customParamType == "TripStartsSoon")
                _app.LoadTripStartsSoonFromNotif(push);
            else
                _app.LoadOneReportFromNotif(push);
        }

        // `tap <text> [#n]`: what a finger on the n-th (default first) control so named does, the first that something
        // handles; an open popup's controls (a later child of a Grid laid over an earlier one) come first.
        static void Tap(string text)
        {
            var n = 1;
            var hash = text.LastIndexOf('#');
            if (hash >= 0 && int.TryParse(text.Substring(hash + 1), out n))
                text = text.Substring(0, hash).TrimEnd();
            else
                n = 1;
            var named = Visible(ScreenReader.VisiblePage(), true).Where(e => Matches(e, text)).ToList();
            if (named.Count == 0)
                throw new InvalidOperationException("nothing shows " + text);
            var finger = named.Select(Finger).Where(a => a != null).Skip(n - 1).FirstOrDefault()
                         ?? throw new InvalidOperationException(text + " cannot be tapped");
            finger();
        }

        static bool Matches(Element e, string text) =>
            string.Equals(e.AutomationId, text, StringComparison.OrdinalIgnoreCase)
            || (text.Length > 0 || e is Button) && string.Equals(ScreenReader.Name(e), text, StringComparison.OrdinalIgnoreCase);

        // What handles a finger on the element: the element, else what lies under it, else its parents.
        static Action Finger(Element target)
        {
            for (var element = target; element != null; element = element.Parent)
            {
                var action = Handler(element);
                if (action != null)
                    return action;
            }
            return null;
        }

        // What the element itself does with a finger; one that does nothing with it lets it through to what an earlier
        // child of its Grid lays in the same cell (a label over a text-less button).
        static Action Handler(Element element)
        {
            if (!(element is VisualElement visual) || visual.IsEnabled && !visual.InputTransparent)
            {
                switch (element)
                {
                    case Button button: return button.SendClicked;
                    case RadioButton radio: return () => radio.IsChecked = true;
                    case Switch toggle: return () => toggle.IsToggled = !toggle.IsToggled;
                    case CheckBox check: return () => check.IsChecked = !check.IsChecked;
                }
                var tap = (element as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                if (tap != null)
                    return () => tap.SendTapped((View)element);
                if (element.Parent is ListView list && element is Cell cell)
                    return () => list.NotifyRowTapped(list.TemplatedItems.GetGlobalIndexOfItem(cell.BindingContext), cell);
            }
            return element is View view && element.Parent is Grid grid
                ? grid.Children.TakeWhile(c => c != view).Reverse().Where(c => Overlaps(c, view)).Select(Handler).FirstOrDefault(a => a != null)
                : null;
        }

        static bool Overlaps(View a, View b) =>
            ScreenReader.Shows(a) && ScreenReader.Shows(b)
            && Grid.GetRow(a) < Grid.GetRow(b) + Grid.GetRowSpan(b) && Grid.GetRow(b) < Grid.GetRow(a) + Grid.GetRowSpan(a)
            && Grid.GetColumn(a) < Grid.GetColumn(b) + Grid.GetColumnSpan(b) && Grid.GetColumn(b) < Grid.GetColumn(a) + Grid.GetColumnSpan(a);

        // `type <input index> <text>`: a finger enters the text input, types once the keyboard is up, and leaves it.
        static void Type(string rest)
        {
            var parts = rest.Split(' ', 2);
            var input = DeviceSetup.RunOnUi(() =>
            {
                var found = Visible(ScreenReader.VisiblePage(), false).OfType<InputView>().ElementAt(int.Parse(parts[0]));
                found.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
                return found;
            }).GetAwaiter().GetResult();
            Thread.Sleep(300);
            DeviceSetup.RunOnUi(() =>
            {
                input.Text = parts.Length > 1 ? parts[1] : "";
                (input as Entry)?.SendCompleted();
                input.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
            }).GetAwaiter().GetResult();
        }

        // `pick <picker index> <item text>`
        static void Pick(string rest)
        {
            var parts = rest.Split(' ', 2);
            var picker = Visible(ScreenReader.VisiblePage(), false).OfType<Picker>().ElementAt(int.Parse(parts[0]));
            var item = parts.Length > 1 ? parts[1] : "";
            var index = picker.Items.ToList().FindIndex(i => string.Equals(i, item, StringComparison.OrdinalIgnoreCase));
            if (index < 0)
                throw new InvalidOperationException(item + " is not one of " + string.Join(", ", picker.Items));
            picker.SelectedIndex = index;
        }

        // `web <url>`: the web view shown follows a link (relative to its page's address), as a finger on a link or on a
        // form's button does: Navigating fires for it and again for each redirect, then Navigated.
        static void Web(string url)
        {
            var web = DeviceSetup.RunOnUi(() => Visible(ScreenReader.VisiblePage(), false).OfType<WebView>().FirstOrDefault()).GetAwaiter().GetResult()
                      ?? throw new InvalidOperationException("no web page is shown");
            var uri = new Uri(new Uri((web.Source as UrlWebViewSource)?.Url ?? "about:blank"), url);
            using (var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }))
                while (true)
                {
                    var navigating = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, web.Source, uri.AbsoluteUri);
                    DeviceSetup.RunOnUi(() => ((IWebViewController)web).SendNavigating(navigating)).GetAwaiter().GetResult();
                    if (navigating.Cancel)
                        return;
                    var response = http.GetAsync(uri).GetAwaiter().GetResult();
                    if ((int)response.StatusCode / 100 != 3 || response.Headers.Location == null)
                    {
                        var result = response.IsSuccessStatusCode ? WebNavigationResult.Success : WebNavigationResult.Failure;
                        DeviceSetup.RunOnUi(() => ((IWebViewController)web).SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, web.Source, uri.AbsoluteUri, result))).GetAwaiter().GetResult();
                        return;
                    }
                    uri = new Uri(uri, response.Headers.Location);
                }
        }

        static void Menu()
        {
            var page = Application.Current.MainPage;
            while (page is NavigationPage navigation) page = navigation.CurrentPage;
            if (page is MasterDetailPage masterDetail) masterDetail.IsPresented = !masterDetail.IsPresented;
        }

        // The elements shown, in reading order; with popupsFirst, a Grid's children laid over an earlier one come first.
        static IEnumerable<Element> Visible(Element element, bool popupsFirst)
        {
            if (element is VisualElement visual && !ScreenReader.Shows(visual)) yield break;
            yield return element;
            IEnumerable<Element> children = element is ListView list ? ScreenReader.Cells(list) : ((IElementController)element).LogicalChildren.ToArray();
            if (popupsFirst)
                children = children.OrderByDescending(c => c is View view && c.Parent is Grid grid && grid.Children.TakeWhile(x => x != view).Any(x => Overlaps(x, view)));
            foreach (var found in children.ToArray().SelectMany(c => Visible(c, popupsFirst)))
                yield return found;
        }
    }
}
