// Stand-in for the "MediaBrowser Saver" plugin: writes an item's metadata to an XML file in its folder
// (mymovies.xml, or <episode>.xml beside an episode), which the "MediaBrowser Reader" stand-in reads back.
using System.IO;
using System.Xml.Serialization;
using mveEngine;

namespace MediaBrowserSaver
{
    public class MediaBrowserSaverPlugin : BasePlugin
    {
        public MediaBrowserSaverPlugin()
        {
            this.Name = "MediaBrowser Saver";
            this.FileName = "MediaBrowserSaver.dll";
            this.Type = PluginType.Saver;
        }

        public override void Write(Item item)
        {
            var file = Path.Combine(item.MetadataLocation, (item.Type == Entity.Episode ? Path.GetFileNameWithoutExtension(item.Path) : "mymovies") + ".xml");
            using (var stream = File.Create(file))
            {
                new XmlSerializer(typeof(Item)).Serialize(stream, item);
            }

            Logger.LoggerInstance.ReportVerbose("Metadata of " + item.Title + " written to " + file);
        }
    }
}
