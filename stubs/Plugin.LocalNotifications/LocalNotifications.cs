// Stands in for Xam.Plugins.Notifier (Plugin.LocalNotifications, not served): a notification is one console line.
using System;
using Plugin.LocalNotifications.Abstractions;

namespace Plugin.LocalNotifications.Abstractions
{
    public interface ILocalNotifications
    {
        /// <summary>
        /// The plugin's scheduled Show overload and its Cancel method are absent here.
        /// </summary>
        void Show(string title, string body, int id = 0);
    }
}

namespace Plugin.LocalNotifications
{
    public static class CrossLocalNotifications
    {
        public static ILocalNotifications Current { get; set; } = new ConsoleNotifications();
    }

    class ConsoleNotifications : ILocalNotifications
    {
        public void Show(string title, string body, int id = 0) =>
            Console.WriteLine($"[local notification {id}] {title}: {body}");
    }
}
