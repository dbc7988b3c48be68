/*
 * Runs plugins of one kind in Order and merges fetched data. FindPossible gathers candidates from
 * all providers, and Fetch asks the provider named in a candidate's ids. UpdateItem copies
 * non-empty, differing properties onto the local item, and LocalFetch lets every local plugin read
 * an item.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace mveEngine
{
    public static class ProvidersUtil
    {
        /// <summary>
        /// These properties are never overwritten by a merge.
        /// </summary>
        private static readonly string[] LocalProperties = { "Id", "Path", "HasChanged" };

        public static List<Item> FindPossible(Item item)
        {
            return PluginsOf(PluginType.Provider).SelectMany(provider => provider.FindPossible(item)).ToList();
        }

        public static Item Fetch(Item candidate)
        {
            // Uses the first provider, by Order, whose Name appears in the candidate's
            // ProvidersId. First throws if none matches.
            return PluginsOf(PluginType.Provider).First(provider => candidate.ProvidersId.Any(id => id.Name == provider.Name)).Fetch(candidate);
        }

        public static void UpdateItem(Item local, Item fetched)
        {
            // Walks every public property of Item by reflection, including lists and Type. List
            // references are copied, so afterwards the local and fetched items share those list
            // instances.
            foreach (var property in typeof(Item).GetProperties().Where(p => !LocalProperties.Contains(p.Name)))
            {
                var value = property.GetValue(fetched, null);
                var current = property.GetValue(local, null);
                // A property is skipped when the fetched value is empty, when it equals the local
                // value (lists compare by reference), or when AddMissingData is on and the local
                // value is already set. For example, a local null Overview always takes the
                // fetched text, but a local title "A" takes "B" only when AddMissingData is off.
                if (IsEmpty(value) || object.Equals(value, current) || (Config.Instance.AddMissingData && !IsEmpty(current)))
                {
                    continue;
                }

                property.SetValue(local, value, null);
                local.HasChanged = true;
            }
        }

        public static void LocalFetch(Item item)
        {
            foreach (var plugin in PluginsOf(PluginType.Local))
            {
                plugin.Read(item);
            }
        }

        internal static List<IPlugin> PluginsOf(PluginType type)
        {
            // Reading Order may load a plugin's options file on first access. OrderBy is stable,
            // so plugins with equal Order keep their load order.
            return Kernel.Instance.Plugins.Where(plugin => plugin.Type == type).OrderBy(plugin => plugin.Options.Order).ToList();
        }

        /// <summary>
        /// Empty means null, an empty string, an empty collection, or a value type at its default.
        /// That default is 0 for numbers, false for bools and the first member for enums, so a
        /// fetched Rating of 0 counts as empty.
        /// </summary>
        private static bool IsEmpty(object value)
        {
            var collection = value as ICollection;
            return value == null
                || (value is string && ((string)value).Length == 0)
                || (collection != null && collection.Count == 0)
                || (value.GetType().IsValueType && value.Equals(Activator.CreateInstance(value.GetType())));
        }
    }
}
