// Stand-in for the "Movie Database" provider plugin, which searches the online movie databases.
// It searches an XML file of entries (a serialized List<mveEngine.Item>) whose path the run sets in the
// MOVIE_DATABASE environment variable.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using mveEngine;

namespace MovieDatabase
{
    public class MovieDatabasePlugin : BasePlugin
    {
        public MovieDatabasePlugin()
        {
            this.Name = "Movie Database";
            this.FileName = "MovieDatabase.dll";
            this.Type = PluginType.Provider;
        }

        public override List<Item> FindPossible(Item item)
        {
            return this.Entries()
                .Where(entry => entry.Type == item.Type && entry.Title.IndexOf(item.Title, StringComparison.OrdinalIgnoreCase) >= 0)
                .Select(entry => new Item { Title = entry.Title, Year = entry.Year, Type = entry.Type, ProvidersId = entry.ProvidersId })
                .ToList();
        }

        public override Item Fetch(Item item)
        {
            return this.Entries()[int.Parse(item.ProvidersId.First(id => id.Name == this.Name).Id)];
        }

        private List<Item> Entries()
        {
            List<Item> entries;
            using (var stream = File.OpenRead(Environment.GetEnvironmentVariable("MOVIE_DATABASE")))
            {
                entries = (List<Item>)new XmlSerializer(typeof(List<Item>)).Deserialize(stream);
            }

            for (var i = 0; i < entries.Count; i++)
            {
                entries[i].ProvidersId = new List<DataProviderId> { new DataProviderId { Name = this.Name, Id = i.ToString() } };
            }

            return entries;
        }
    }
}
