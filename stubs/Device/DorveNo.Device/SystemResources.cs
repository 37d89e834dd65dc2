// Stands in for the Android head's system styles provider and its Application.Properties store
// (PropertyStore.forms, written with DataContractSerializer as the phone does, in DeviceSetup.DataDirectory).
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace DorveNo.Phone
{
    public sealed class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            var resources = new ResourceDictionary();
            resources[Device.Styles.TitleStyleKey] = LabelStyle(24);
            resources[Device.Styles.SubtitleStyleKey] = LabelStyle(16);
            resources[Device.Styles.BodyStyleKey] = LabelStyle(16);
            resources[Device.Styles.CaptionStyleKey] = LabelStyle(12);
            resources[Device.Styles.ListItemTextStyleKey] = LabelStyle(16);
            resources[Device.Styles.ListItemDetailTextStyleKey] = LabelStyle(14);
            return resources;
        }

        /// <summary>
        /// Each style sets only a fixed font size. The Android head's provider builds these styles
        /// from the phone's theme text appearances.
        /// </summary>
        static Style LabelStyle(double fontSize)
        {
            var style = new Style(typeof(Label));
            style.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = fontSize });
            return style;
        }
    }

    public sealed class PropertiesStore : IDeserializer
    {
        static string FilePath => Path.Combine(DeviceSetup.DataDirectory, "PropertyStore.forms");

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            try
            {
                if (File.Exists(FilePath))
                    using (var stream = File.OpenRead(FilePath))
                        return Task.FromResult((IDictionary<string, object>)new DataContractSerializer(typeof(Dictionary<string, object>)).ReadObject(stream));
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("[phone] could not read properties: " + e.Message);
            }
            return Task.FromResult<IDictionary<string, object>>(null);
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            var temp = FilePath + ".tmp";
            try
            {
                using (var stream = File.Create(temp))
                    new DataContractSerializer(typeof(Dictionary<string, object>)).WriteObject(stream, new Dictionary<string, object>(properties));
                File.Move(temp, FilePath, true);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("[phone] could not save properties: " + e.Message);
            }
            return Task.CompletedTask;
        }
    }
}
