/*
 * Plugin contract. A plugin has a name, a file name, a kind, persisted options whose Order sets
 * run order within its kind, and hooks for items. ProvidersUtil calls Read on Local plugins,
 * FindPossible and Fetch on Provider plugins, and Write on Saver plugins.
 */
using System;
using System.Collections.Generic;

namespace mveEngine
{
    public enum PluginType
    {
        Local,
        Provider,
        Saver
    }

    [Serializable]
    public class PluginOptions
    {
        /// <summary>
        /// Sorted ascending by ProvidersUtil.PluginsOf; the default is 0.
        /// </summary>
        public int Order { get; set; }
    }

    public interface IPlugin
    {
        string Name { get; }

        string FileName { get; }

        PluginType Type { get; }

        PluginOptions Options { get; }

        bool IsConfigurable { get; }

        void Configure();

        void Save();

        List<Item> FindPossible(Item item);

        Item Fetch(Item item);

        void Read(Item item);

        void Write(Item item);
    }
}
