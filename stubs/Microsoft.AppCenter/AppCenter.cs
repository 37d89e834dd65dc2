// Stands in for Microsoft.AppCenter.Analytics and Microsoft.AppCenter.Crashes (not served). Nothing is sent: events
// and errors are kept in memory for a run to read, and tracking never throws.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static ConcurrentQueue<KeyValuePair<string, IDictionary<string, string>>> TrackedEvents { get; } =
            new ConcurrentQueue<KeyValuePair<string, IDictionary<string, string>>>();

        public static void TrackEvent(string name, IDictionary<string, string> properties = null) =>
            TrackedEvents.Enqueue(new KeyValuePair<string, IDictionary<string, string>>(name, properties));
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static ConcurrentQueue<Exception> TrackedErrors { get; } = new ConcurrentQueue<Exception>();

        public static void TrackError(Exception exception, IDictionary<string, string> properties = null) =>
            TrackedErrors.Enqueue(exception);
    }
}
