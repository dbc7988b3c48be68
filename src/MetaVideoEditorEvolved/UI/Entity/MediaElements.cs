/*
 * UI-side video entities: a Guid id, a changed flag, a title, and poster and backdrop collections.
 * CopyToMediaUiEntity fills one of these elements from an engine Item.
 */
using System;
using System.Collections.ObjectModel;
using mveEngine;

namespace MetaVideoEditorEvolved.UI.Entity
{
    public abstract class MediaItemBaseEntity
    {
        public Guid Id { get; set; }
    }

    public abstract class FileMediaElement : MediaItemBaseEntity
    {
        public bool HasChanged { get; set; }
    }

    public abstract class VideoMediaElement : FileMediaElement
    {
        /// <summary>
        /// Both collections start empty, so they are never null unless a caller assigns null.
        /// </summary>
        protected VideoMediaElement()
        {
            this.Posters = new ObservableCollection<Poster>();
            this.Backdrops = new ObservableCollection<Poster>();
        }

        public string Title { get; set; }

        public ObservableCollection<Poster> Posters { get; set; }

        public ObservableCollection<Poster> Backdrops { get; set; }

        public bool IsCheckedForUpdate { get; set; }
    }

    public class MovieMediaItem : VideoMediaElement
    {
    }

    public static class ItemExtensions
    {
        public static void CopyToMediaUiEntity(this Item item, VideoMediaElement element)
        {
            element.Title = item.Title;
            // The constructor copies the item's lists into new collections. Adding to or removing
            // from the element's collections leaves the Item's lists unchanged, but the Poster
            // objects themselves are shared.
            element.Posters = new ObservableCollection<Poster>(item.ImagesPaths);
            element.Backdrops = new ObservableCollection<Poster>(item.BackdropImagePaths);
            element.HasChanged = item.HasChanged;
        }
    }
}
