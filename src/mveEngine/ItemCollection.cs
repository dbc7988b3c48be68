/*
 * Builds the media library by scanning each existing root folder. Every item found gets an engine
 * Item in ItemsList and a WinForms node under its root's node in MainNodes. Folders with Season
 * subfolders become series, folders with videos become movies, and any other folder becomes a
 * plain folder that is scanned further. After the scan, local plugins read every item.
 * AutoSearchItem merges provider data, and SaveItem hands items to the savers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace mveEngine
{
    public class ItemCollection
    {
        public ItemCollection(List<string> rootFolders)
        {
            this.ItemsList = new List<Item>();
            this.MainNodes = new List<TreeNode>();
            this.CheckedItems = new List<Item>();
            // Missing roots are skipped silently. A root gets only a node, never an Item.
            foreach (var root in rootFolders.Where(Directory.Exists))
            {
                var name = new DirectoryInfo(root).Name;
                var node = new TreeNode(name) { Name = name };
                this.ScanFolder(root, node.Nodes);
                this.MainNodes.Add(node);
            }

            // This works during Kernel.Init because Instance and Plugins are assigned before this
            // constructor runs.
            this.RefreshData();
        }

        public List<Item> ItemsList { get; private set; }

        public List<TreeNode> MainNodes { get; private set; }

        public Item SelectedItem { get; set; }

        public TreeNode SelectedNode { get; set; }

        public List<Item> CheckedItems { get; private set; }

        /// <summary>
        /// Only the first candidate across all providers, in Order, is fetched. With no candidates
        /// the item is left untouched. Fetch throws if no provider's name matches the candidate's
        /// ids.
        /// </summary>
        public void AutoSearchItem(Item item)
        {
            var candidates = ProvidersUtil.FindPossible(item);
            if (candidates.Any())
            {
                ProvidersUtil.UpdateItem(item, ProvidersUtil.Fetch(candidates.First()));
            }
        }

        /// <summary>
        /// Savers run in Order. HasChanged is cleared only if every Write returns without throwing.
        /// </summary>
        public void SaveItem(Item item)
        {
            foreach (var saver in ProvidersUtil.PluginsOf(PluginType.Saver))
            {
                saver.Write(item);
            }

            item.HasChanged = false;
        }

        public void RefreshData()
        {
            this.ItemsList.ForEach(ProvidersUtil.LocalFetch);
        }

        private void ScanFolder(string folder, TreeNodeCollection nodes)
        {
            // Only subdirectories are visited, so video files lying directly in a scanned folder
            // get no Item there.
            foreach (var directory in Directory.GetDirectories(folder).OrderBy(d => d))
            {
                // Under "Show", "Season 1" matches the prefix but "Specials" does not. A folder
                // with any Season subfolder becomes a series even if it also holds videos, and its
                // other subfolders are not scanned.
                var seasons = Directory.GetDirectories(directory).Where(d => Path.GetFileName(d).StartsWith("Season", StringComparison.OrdinalIgnoreCase)).OrderBy(d => d).ToList();
                var videos = FileUtil.GetVideoFiles(directory);
                if (seasons.Any())
                {
                    var serie = this.AddItem(directory, Entity.Serie, new List<string>(), nodes);
                    foreach (var season in seasons)
                    {
                        var seasonNode = this.AddItem(season, Entity.Season, new List<string>(), serie.Nodes);
                        // Each episode item holds just its own file in VideoFiles.
                        FileUtil.GetVideoFiles(season).ForEach(episode => this.AddItem(episode, Entity.Episode, new List<string> { episode }, seasonNode.Nodes));
                    }
                }
                else if (videos.Any())
                {
                    this.AddItem(directory, Entity.Movie, videos, nodes);
                }
                else
                {
                    // Folder items get an empty video list. Their subfolders are scanned beneath
                    // their node with no depth limit.
                    this.ScanFolder(directory, this.AddItem(directory, Entity.Folder, videos, nodes).Nodes);
                }
            }
        }

        private TreeNode AddItem(string path, Entity type, List<string> videoFiles, TreeNodeCollection nodes)
        {
            // Episode is the only file-backed kind. For "/tv/Show/Season 1/E01.mkv" the title is
            // "E01" and the metadata location is "/tv/Show/Season 1".
            var isFile = type == Entity.Episode;
            // The id is derived from the path, so rescanning the same path gives the same id. The
            // node's Tag carries that id to link the node back to its Item.
            var item = new Item
                {
                    Id = FileUtil.GetMD5(path).ToString(),
                    Title = isFile ? Path.GetFileNameWithoutExtension(path) : Path.GetFileName(path),
                    Path = path,
                    Type = type,
                    MetadataLocation = isFile ? Path.GetDirectoryName(path) : path,
                    VideoFiles = videoFiles
                };
            this.ItemsList.Add(item);
            var node = new TreeNode(item.Title) { Name = item.Title, Tag = item.Id };
            nodes.Add(node);
            return node;
        }
    }
}
