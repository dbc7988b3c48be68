/*
 * Default plugin whose hooks do nothing. Finding returns no candidates, fetching returns the input
 * item, and reading and writing have no effect. Options load lazily from a file named after the
 * plugin in the options folder, and Save writes them back.
 */
using System.Collections.Generic;
using System.IO;

namespace mveEngine
{
    public class BasePlugin : IPlugin
    {
        private PluginOptions options;

        public string Name { get; set; }

        public string FileName { get; set; }

        public PluginType Type { get; set; }

        public PluginOptions Options
        {
            get
            {
                if (this.options == null)
                {
                    // Loaded once per instance. A missing file gives default options with Order 0.
                    // Name must be set before the first access, because the file path is built
                    // from it.
                    this.options = File.Exists(this.OptionsFile) ? (PluginOptions)Serializer.Deserialization(this.OptionsFile) : new PluginOptions();
                }

                return this.options;
            }
        }

        public virtual bool IsConfigurable
        {
            get { return false; }
        }

        private string OptionsFile
        {
            get { return Path.Combine(ApplicationPaths.AppPluginOptionsPath, this.Name); }
        }

        public virtual void Configure()
        {
        }

        public void Save()
        {
            // Reading Options here loads or creates them first, so saving before any access writes
            // the file's current or default values.
            Serializer.Serialization(this.OptionsFile, this.Options);
        }

        public virtual List<Item> FindPossible(Item item)
        {
            return new List<Item>();
        }

        public virtual Item Fetch(Item item)
        {
            return item;
        }

        public virtual void Read(Item item)
        {
        }

        public virtual void Write(Item item)
        {
        }
    }
}
