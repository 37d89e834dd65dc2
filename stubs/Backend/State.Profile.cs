// Stands in for the skins an operator sets up for admin users: each skin in Seed/skins.json is a white label's settings
// with some values changed, served by api-server.example api/WhiteLabel/v2/GetResourcesFromSkin under the skin's name.
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace DorveNo.Backend
{
    public partial class State
    {
        public void SeedSkins()
        {
            var seed = JsonNode.Parse(File.ReadAllText(Path.Combine(Dir, "Seed", "skins.json")));
            foreach (var s in seed["skins"].AsArray())
            {
                var from = WhiteLabels.First(w => w.Skin == (string)s["from"]);
                var settings = from.Settings.DeepClone();
                Merge(settings.AsObject(), s["changes"].AsObject());
                WhiteLabels.Add(new WhiteLabel { Id = -1, Skin = (string)s["skin"], Modified = from.Modified, Settings = settings });
            }
        }

        static void Merge(JsonObject into, JsonObject changes)
        {
            foreach (var kv in changes.ToList())
                if (kv.Value is JsonObject o && into[kv.Key] is JsonObject inner) Merge(inner, o);
                else into[kv.Key] = kv.Value?.DeepClone();
        }
    }
}
