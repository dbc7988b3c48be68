/*
 * Engine singleton holding the loaded plugins and the item collection; Instance is null until Init
 * runs. Init loads every DLL in the plugin folder before building the item collection from the
 * configured roots, so local plugins can read items during the first scan. InstallPlugin downloads
 * and loads a plugin at runtime, and DeletePlugin removes one along with its files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;

namespace mveEngine
{
    public class Kernel
    {
        private static readonly ResourceManager Strings = new ResourceManager("mveEngine.Strings", typeof(Kernel).Assembly);

        public static Kernel Instance { get; private set; }

        public ItemCollection ItemCollection { get; set; }

        public List<IPlugin> Plugins { get; private set; }

        public static void Init()
        {
            // Instance is assigned before loading and before the item collection is built, because
            // code reached from the ItemCollection constructor reads Kernel.Instance.Plugins.
            Instance = new Kernel { Plugins = new List<IPlugin>() };
            foreach (var file in Directory.GetFiles(ApplicationPaths.AppPluginPath, "*.dll"))
            {
                // A DLL with no concrete IPlugin type makes LoadPlugin throw, which aborts Init.
                Instance.Plugins.Add(LoadPlugin(file));
            }

            Instance.ItemCollection = new ItemCollection(Config.Instance.RootFolders);
        }

        public string GetString(string key)
        {
            // ResourceManager returns null for a key it does not find.
            return Strings.GetString(key);
        }

        /// <summary>
        /// The callbacks are optional. The steps run in order: report status, download into the
        /// plugin folder under the source's file name, load, add, log, then report installation. A
        /// failure is logged, then passed to failed, or rethrown when failed is null.
        /// </summary>
        public void InstallPlugin(string source, string name, Action<string> status, Action<IPlugin> installed, Action<Exception> failed)
        {
            try
            {
                if (status != null)
                {
                    status(name);
                }

                var file = Path.Combine(ApplicationPaths.AppPluginPath, Path.GetFileName(source));
                Updater.Download(source, file);
                var plugin = LoadPlugin(file);
                // Duplicates are not checked, so installing the same plugin twice adds two
                // entries.
                this.Plugins.Add(plugin);
                Logger.LoggerInstance.ReportVerbose("Plugin " + name + " installed");
                if (installed != null)
                {
                    installed(plugin);
                }
            }
            catch (Exception ex)
            {
                Logger.LoggerInstance.ReportException("Error installing plugin " + name, ex);
                if (failed == null)
                {
                    throw;
                }

                failed(ex);
            }
        }

        public void DeletePlugin(IPlugin plugin)
        {
            this.Plugins.Remove(plugin);
            // File.Delete does not throw for a missing file, and both folder properties create
            // their directories first.
            File.Delete(Path.Combine(ApplicationPaths.AppPluginPath, plugin.FileName));
            File.Delete(Path.Combine(ApplicationPaths.AppPluginOptionsPath, plugin.Name));
        }

        private static IPlugin LoadPlugin(string file)
        {
            // Loading from bytes keeps the DLL file unlocked, so DeletePlugin can remove it. The
            // first concrete type implementing IPlugin is created through its parameterless
            // constructor.
            var assembly = Assembly.Load(File.ReadAllBytes(file));
            return (IPlugin)Activator.CreateInstance(assembly.GetTypes().First(type => typeof(IPlugin).IsAssignableFrom(type) && !type.IsAbstract));
        }
    }
}
