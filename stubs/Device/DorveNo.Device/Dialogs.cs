// Stands in for the phone's alert, action sheet and prompt dialogs: each is recorded and answered at once,
// by Dialogs.Answerer when set (it returns the chosen button or the typed text), else with Cancel.
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace DorveNo.Phone
{
    public sealed class ShownDialog
    {
        public string Kind { get; internal set; }
        public Page Page { get; internal set; }
        public string Title { get; internal set; }
        public string Message { get; internal set; }
        public IReadOnlyList<string> Buttons { get; internal set; }
        public string Cancel { get; internal set; }
        public string Answer { get; internal set; }

        public override string ToString() => $"{Kind} \"{Title}\": {Message} [{string.Join("|", Buttons)}] -> {Answer ?? "(none)"}";
    }

    public static class Dialogs
    {
        static readonly object Subscriber = new object();
        static readonly List<ShownDialog> ShownList = new List<ShownDialog>();

        public static Func<ShownDialog, string> Answerer { get; set; }

        public static IReadOnlyList<ShownDialog> Shown { get { lock (ShownList) return ShownList.ToArray(); } }

        public static ShownDialog Last { get { lock (ShownList) return ShownList.LastOrDefault(); } }

        public static void Clear() { lock (ShownList) ShownList.Clear(); }

        internal static void Listen()
        {
            MessagingCenter.Subscribe<Page, AlertArguments>(Subscriber, Page.AlertSignalName, (page, a) =>
            {
                var answer = Show("alert", page, a.Title, a.Message, new[] { a.Accept, a.Cancel }, a.Cancel);
                a.SetResult(answer != null && answer == a.Accept);
            });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(Subscriber, Page.ActionSheetSignalName, (page, a) =>
                a.SetResult(Show("actionsheet", page, a.Title, null, new[] { a.Destruction }.Concat(a.Buttons ?? new string[0]).Concat(new[] { a.Cancel }), a.Cancel)));
            MessagingCenter.Subscribe<Page, PromptArguments>(Subscriber, Page.PromptSignalName, (page, a) =>
                a.SetResult(Show("prompt", page, a.Title, a.Message, new[] { a.Accept, a.Cancel }, null)));
        }

        static string Show(string kind, Page page, string title, string message, IEnumerable<string> buttons, string cancel)
        {
            var dialog = new ShownDialog { Kind = kind, Page = page, Title = title, Message = message, Cancel = cancel, Buttons = buttons.Where(b => b != null).ToArray() };
            lock (ShownList) ShownList.Add(dialog);
            var answerer = Answerer;
            dialog.Answer = answerer != null ? answerer(dialog) : cancel;
            Console.WriteLine("[phone] " + dialog);
            return dialog.Answer;
        }
    }
}
