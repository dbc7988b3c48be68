/*
 * UI-side library tree. Each node has a name, an id, an optional engine Item and children, and its
 * subclass marks the kind of media. ToTreeNode converts the tree to WinForms nodes, and
 * AsEnumerable flattens it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Forms;
using mveEngine;

namespace MetaVideoEditorEvolved.Entity
{
    public abstract class MediaItem
    {
        protected MediaItem()
        {
            this.Childs = new ObservableCollection<MediaItem>();
        }

        public string Name { get; set; }

        public Guid MediaId { get; set; }

        public Item MveItem { get; set; }

        public ObservableCollection<MediaItem> Childs { get; private set; }

        public TreeNode ToTreeNode()
        {
            // The tag holds the id string only when an engine item is attached, so nodes without
            // one get a null tag. Recursion rebuilds the whole subtree.
            var node = new TreeNode(this.Name) { Name = this.Name, Tag = this.MveItem != null ? this.MediaId.ToString() : null };
            node.Nodes.AddRange(this.Childs.Select(child => child.ToTreeNode()).ToArray());
            return node;
        }

        public IEnumerable<MediaItem> AsEnumerable()
        {
            // Pre-order traversal: each node comes before its children, and children keep
            // collection order. For example: serie, season 1, its episodes, then season 2.
            return new[] { this }.Concat(this.Childs.SelectMany(child => child.AsEnumerable()));
        }
    }

    public class MovieMediaItem : MediaItem
    {
    }

    public class SerieMediaItem : MediaItem
    {
    }

    public class SeasonMediaItem : MediaItem
    {
    }

    public class EpisodeMediaItem : MediaItem
    {
    }

    public class FolderMediaItem : MediaItem
    {
    }
}
