/*
 * Thin wrappers over Dictionary: one stores a value whether or not its key already exists, the
 * others only report whether a key is present for three key and value type pairs.
 */
using System.Collections.Generic;

namespace DorveNo.Common.Helpers
{
    public static class DicoHelper
    {
        /// <summary>
        /// Both branches store newValue; the looked-up value is discarded, so an existing entry is
        /// simply overwritten.
        /// </summary>
        public static void addOrUpdateIntInt(Dictionary<int, int> dic, int key, int newValue)
        {
            int val;
            if (dic.TryGetValue(key, out val))
            {
                dic[key] = newValue;
            }
            else
            {
                dic.Add(key, newValue);
            }
        }

        public static bool isKeyPresent(Dictionary<int, int> dic, int key)
        {
            int val;
            return dic.TryGetValue(key, out val);
        }
        public static bool isKeyPresent(Dictionary<int, string> dic, int key)
        {
            string val;
            return dic.TryGetValue(key, out val);
        }

        public static bool isKeyPresent(Dictionary<string, string> dic, string key)
        {
            string val;
            return dic.TryGetValue(key, out val);
        }
    }
}
