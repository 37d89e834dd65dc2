// Stands in for the phone's IPlatformSpecificUtils: the installed version is the setting DORVENO_APP_VERSION
// (default "1.0.0"); the device id and the push token (the platform's answer to a push subscription) are made once and
// kept in the phone's data folder; local notifications are recorded.
using System;
using System.IO;
using DorveNo.Common.Services;

namespace DorveNo.Phone.Services
{
    public sealed class PlatformUtils : IPlatformSpecificUtils
    {
        public string GetVersion() => GetVersionNumber();

        public string GetVersionNumber() => Asked.Setting("DORVENO_APP_VERSION", "1.0.0");

        public string GetDeviceId() => Kept("device-id");

        public static string GetPushToken() => Kept("push-token");

        static string Kept(string name)
        {
            var file = Path.Combine(DeviceSetup.DataDirectory, name);
            lock (typeof(PlatformUtils))
            {
                if (!File.Exists(file))
                    File.WriteAllText(file, Guid.NewGuid().ToString("N"));
                return File.ReadAllText(file).Trim();
            }
        }

        public void TriggerLocalNotification() => Asked.Record("local notification");
    }
}
