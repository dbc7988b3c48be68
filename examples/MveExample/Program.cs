/*
 * Command-line example that runs the engine on one media folder. It stores the folder and update
 * source in the config, passes the database path through an environment variable, and starts the
 * kernel. If no plugins are loaded yet, it installs every available one. It then prints the
 * library tree and runs a multi auto search over all movies twice, once with false and once with
 * true as the second argument. After each run it polls until the search settles, then prints each
 * item's status or the XML files in its metadata folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using MetaVideoEditorEvolved.Entity;
using MetaVideoEditorEvolved.Helper;
using MetaVideoEditorEvolved.UI.Entity;
using MetaVideoEditorEvolved.ViewModel;
using mveEngine;

namespace MveExample
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Exactly three arguments are required; any other count prints the usage line and
            // exits with code 1.
            if (args.Length != 3)
            {
                Console.WriteLine("usage: mono MveExample.exe <media folder> <update source address> <movie database file>");
                return 1;
            }

            // Each Config setter writes the whole config file at once, so these two assignments
            // save it twice.
            Config.Instance.RootFolders = new List<string> { Path.GetFullPath(args[0]) };
            Config.Instance.UpdateSource = args[1];
            Environment.SetEnvironmentVariable("MOVIE_DATABASE", Path.GetFullPath(args[2]));
            var helper = new KernelHelper();
            helper.InitKernel();
            // Only runs when the kernel holds no plugins. Null callbacks make InstallPlugin
            // rethrow any failure after logging it, which ends the program.
            if (!Kernel.Instance.Plugins.Any())
            {
                Updater.ForceDownloadUpdateFile();
                foreach (var plugin in PluginSourceCollection.Instance.AvailablePlugins)
                {
                    Console.WriteLine("Installing plugin " + plugin.Name);
                    Kernel.Instance.InstallPlugin(Updater.UpdatePath + plugin.FileName, plugin.Name, null, null, null);
                }

                Config.Instance.IsFirstRun = false;
                helper.ReloadItemCollection();
            }

            var library = helper.RetrieveMainNodesAsMediaItems();
            foreach (var root in library)
            {
                Print(root, string.Empty);
            }

            // Flattens each root tree depth-first and keeps only entity movies. Each one becomes a
            // UI movie carrying just its id and title. The two MovieMediaItem types share a name,
            // hence the full qualification.
            var movies = library.SelectMany(root => root.AsEnumerable()).OfType<MetaVideoEditorEvolved.Entity.MovieMediaItem>()
                .Select(movie => (MediaItemBaseEntity)new MetaVideoEditorEvolved.UI.Entity.MovieMediaItem { Id = movie.MediaId, Title = movie.MveItem.Title })
                .ToList();
            foreach (var item in Run(new MultiAutoSearchVM(movies, false)))
            {
                Console.WriteLine("Auto search: {0}: {1}", item.Item.Title, item.Status);
            }

            foreach (var item in Run(new MultiAutoSearchVM(movies, true)))
            {
                // Engine ids are stored as strings, so the UI Guid is compared in its string form.
                // First throws if no engine item matches.
                var saved = Kernel.Instance.ItemCollection.ItemsList.First(i => i.Id == item.Item.Id.ToString());
                Console.WriteLine("Saved: {0}: {1}", item.Item.Title, string.Join(", ", Directory.GetFiles(saved.MetadataLocation, "*.xml")));
            }

            return 0;
        }

        /// <summary>
        /// Polls every 50 ms until the search reports complete and no item is still Uknown. It
        /// never returns if either condition stays unmet.
        /// </summary>
        private static IEnumerable<MultiAutoSearchItem> Run(MultiAutoSearchVM search)
        {
            while (!search.IsComplete || search.Items.Any(item => item.Status == ActionStatus.Uknown))
            {
                Thread.Sleep(50);
            }

            return search.Items;
        }

        /// <summary>
        /// Recurses with two more spaces per level and strips "MediaItem" from the type name, so a
        /// SeasonMediaItem prints as "Season".
        /// </summary>
        private static void Print(MediaItem item, string indent)
        {
            Console.WriteLine("{0}{1} ({2})", indent, item.Name, item.GetType().Name.Replace("MediaItem", string.Empty));
            foreach (var child in item.Childs)
            {
                Print(child, indent + "  ");
            }
        }
    }
}
