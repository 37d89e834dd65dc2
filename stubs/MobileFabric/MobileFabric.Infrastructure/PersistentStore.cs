// Stands in for the framework's persistent properties: one JSON file (Newtonsoft, so [JsonIgnore] holds), at
// $DORVENO_DATA_DIR/persistent.json, else <local application data>/DorveNo/persistent.json. An image source is kept
// as its address (a notification's icon), so that it reads back.
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;

namespace MobileFabric.Infrastructure.Classes
{
    internal sealed class PersistentStore
    {
        private static readonly JsonSerializer Serializer = JsonSerializer.Create(new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore, Converters = { new ImageSourceConverter() } });
        private readonly object _lock = new object();
        private JObject _data;

        public PersistentStore()
        {
            string dir = Environment.GetEnvironmentVariable("DORVENO_DATA_DIR");
            if (string.IsNullOrEmpty(dir))
                dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DorveNo");
            FilePath = Path.Combine(dir, "persistent.json");
        }

        public string FilePath { get; }

        private JObject Data
        {
            get
            {
                if (_data == null)
                    _data = File.Exists(FilePath) ? JObject.Parse(File.ReadAllText(FilePath)) : new JObject();
                return _data;
            }
        }

        // A missing key, a stored null or a value that does not read as T gives the default.
        public T Load<T>(string key, T defaultValue)
        {
            JToken token;
            lock (_lock)
                token = Data[key];
            if (token == null || token.Type == JTokenType.Null)
                return defaultValue;
            try
            {
                return token.ToObject<T>(Serializer);
            }
            catch (JsonException)
            {
                return defaultValue;
            }
        }

        // A null value removes the key.
        public void Save(string key, object value)
        {
            JToken token = value == null ? null : JToken.FromObject(value, Serializer);
            lock (_lock)
            {
                if (token == null)
                    Data.Remove(key);
                else
                    Data[key] = token;
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                string temp = FilePath + ".tmp";
                File.WriteAllText(temp, Data.ToString(Formatting.Indented));
                File.Move(temp, FilePath, true);
            }
        }

        private sealed class ImageSourceConverter : JsonConverter<ImageSource>
        {
            public override void WriteJson(JsonWriter writer, ImageSource value, JsonSerializer serializer)
            {
                writer.WriteValue((value as UriImageSource)?.Uri?.ToString() ?? (value as FileImageSource)?.File);
            }

            public override ImageSource ReadJson(JsonReader reader, Type objectType, ImageSource existingValue, bool hasExistingValue, JsonSerializer serializer)
            {
                if (reader.TokenType != JsonToken.String)
                {
                    reader.Skip();
                    return null;
                }
                string address = (string)reader.Value;
                return address.Contains("://") ? ImageSource.FromUri(new Uri(address)) : ImageSource.FromFile(address);
            }
        }
    }
}
