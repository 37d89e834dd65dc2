// What the app asked of the phone's own services (analytics, store, sharing, sign-in...): each stand-in records
// one line per call here and prints it, so a run or a test can read it.
using System;
using System.Collections.Generic;

namespace DorveNo.Phone.Services
{
    public static class Asked
    {
        static readonly List<string> Lines = new List<string>();

        public static IReadOnlyList<string> All { get { lock (Lines) return Lines.ToArray(); } }

        public static void Clear() { lock (Lines) Lines.Clear(); }

        internal static void Record(string line)
        {
            lock (Lines) Lines.Add(line);
            Console.WriteLine("[phone] " + line);
        }

        internal static string Setting(string name, string fallback)
        {
            var value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(value) ? fallback : value;
        }
    }
}
