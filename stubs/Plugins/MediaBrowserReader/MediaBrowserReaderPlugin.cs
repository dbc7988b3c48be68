// Stand-in for the "MediaBrowser Reader" plugin: reads the XML file that the "MediaBrowser Saver" stand-in
// wrote in an item's folder back into the item.
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using mveEngine;

namespace MediaBrowserReader
{
    public class MediaBrowserReaderPlugin : BasePlugin
    {
        private static readonly string[] ScannedProperties = { "Id", "Path", "MetadataLocation", "VideoFiles", "HasChanged" };

        public MediaBrowserReaderPlugin()
        {
            this.Name = "MediaBrowser Reader";
            this.FileName = "MediaBrowserReader.dll";
            this.Type = PluginType.Local;
        }

        public override void Read(Item item)
        {
            var file = Path.Combine(item.MetadataLocation, (item.Type == Entity.Episode ? Path.GetFileNameWithoutExtension(item.Path) : "mymovies") + ".xml");
            if (!File.Exists(file))
            {
                return;
            }

            Item saved;
            using (var stream = File.OpenRead(file))
            {
                saved = (Item)new XmlSerializer(typeof(Item)).Deserialize(stream);
            }

            foreach (var property in typeof(Item).GetProperties().Where(p => !ScannedProperties.Contains(p.Name)))
            {
                property.SetValue(item, property.GetValue(saved, null), null);
            }
        }
    }
}
