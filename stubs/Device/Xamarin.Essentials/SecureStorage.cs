// Stands in for Xamarin.Essentials SecureStorage: values kept in securestorage.json under DORVENO_DATA_DIR
// (else the local application data folder's DorveNo directory).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class SecureStorage
    {
        static readonly object Gate = new object();

        public static Task<string> GetAsync(string key)
        {
            lock (Gate)
            {
                string value;
                return Task.FromResult(Load().TryGetValue(key, out value) ? value : null);
            }
        }

        /// <summary>
        /// There is no argument check: a null value is stored and read back as null, where
        /// Xamarin.Essentials throws ArgumentNullException.
        /// </summary>
        public static Task SetAsync(string key, string value)
        {
            lock (Gate)
            {
                var values = Load();
                values[key] = value;
                // The values are written as plain JSON with no encryption. Xamarin.Essentials
                // keeps them encrypted through the platform's key store.
                File.WriteAllText(FilePath(), JsonSerializer.Serialize(values));
            }
            return Task.CompletedTask;
        }

        static Dictionary<string, string> Load()
        {
            var path = FilePath();
            return File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) : new Dictionary<string, string>();
        }

        static string FilePath()
        {
            var dir = Environment.GetEnvironmentVariable("DORVENO_DATA_DIR");
            if (string.IsNullOrEmpty(dir))
            {
                var root = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                dir = Path.Combine(string.IsNullOrEmpty(root) ? Path.GetTempPath() : root, "DorveNo");
            }
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, "securestorage.json");
        }
    }
}
