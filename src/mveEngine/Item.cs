/*
 * Engine-side media record holding text metadata, optional numbers, lists of people, genres and
 * files, and poster lists. The file also defines enums for entity kind and video type, plus poster
 * and provider-id records. The constructor fills every list so none start null. UpdateItem merges
 * another item into this one through ProvidersUtil.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace mveEngine
{
    /// <summary>
    /// ItemCollection.AddItem treats only Episode as a file. Movie is the first member, so
    /// UpdateItem counts a fetched Movie as empty.
    /// </summary>
    public enum Entity
    {
        Movie,
        Serie,
        Season,
        Episode,
        Folder
    }

    public enum VideoType
    {
        None,
        Mpg,
        Ts
    }

    [Serializable]
    public class Poster
    {
        public string Image { get; set; }

        public bool Checked { get; set; }
    }

    /// <summary>
    /// ProvidersUtil.Fetch picks the provider plugin whose Name equals one of these entries' names.
    /// </summary>
    [Serializable]
    public class DataProviderId
    {
        public string Name { get; set; }

        public string Id { get; set; }
    }

    [Serializable]
    public class Item
    {
        /// <summary>
        /// Only lists are filled. Strings, nullable numbers and the Primary posters stay null, and
        /// DateAdded stays at its default. Empty lists count as empty in UpdateItem, so a fresh
        /// list never overwrites local data.
        /// </summary>
        public Item()
        {
            this.Actors = new List<string>();
            this.Crew = new List<string>();
            this.Countries = new List<string>();
            this.Genres = new List<string>();
            this.Studios = new List<string>();
            this.TagLines = new List<string>();
            this.VideoFiles = new List<string>();
            this.TrailerFiles = new ObservableCollection<string>();
            this.ImagesPaths = new List<Poster>();
            this.BackdropImagePaths = new List<Poster>();
            this.BannersPaths = new List<Poster>();
            this.ProvidersId = new List<DataProviderId>();
        }

        /// <summary>
        /// ItemCollection sets this to the MD5 Guid string of the item's path. UpdateItem never
        /// copies it.
        /// </summary>
        public string Id { get; set; }

        public string Title { get; set; }

        public string OriginalTitle { get; set; }

        public string SortTitle { get; set; }

        public string SeriesName { get; set; }

        public string Overview { get; set; }

        /// <summary>
        /// Excluded from merging, like Id and HasChanged.
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// For episodes this is the folder containing the file; for every other kind, the item's
        /// own folder.
        /// </summary>
        public string MetadataLocation { get; set; }

        public string Mediatype { get; set; }

        public string MPAARating { get; set; }

        public string AspectRatio { get; set; }

        /// <summary>
        /// Null means unknown. A fetched 0 boxes to a default int, which counts as empty, so it
        /// never overwrites a local value.
        /// </summary>
        public int? Year { get; set; }

        public int? RunningTime { get; set; }

        public int? EpisodeNumber { get; set; }

        public int? SeasonNumber { get; set; }

        public float? Rating { get; set; }

        public DateTime DateAdded { get; set; }

        /// <summary>
        /// False is a default value, so a fetched false never replaces a local true during
        /// UpdateItem.
        /// </summary>
        public bool Watched { get; set; }

        /// <summary>
        /// UpdateItem sets this when it copies any property, and ItemCollection.SaveItem clears it
        /// after the savers run. It is never copied during a merge.
        /// </summary>
        public bool HasChanged { get; set; }

        public Entity Type { get; set; }

        public List<string> Actors { get; set; }

        public List<string> Crew { get; set; }

        public List<string> Countries { get; set; }

        public List<string> Genres { get; set; }

        public List<string> Studios { get; set; }

        public List<string> TagLines { get; set; }

        public List<string> VideoFiles { get; set; }

        public ObservableCollection<string> TrailerFiles { get; set; }

        public Poster PrimaryImage { get; set; }

        public Poster PrimaryBackdrop { get; set; }

        public Poster PrimaryBanner { get; set; }

        public List<Poster> ImagesPaths { get; set; }

        public List<Poster> BackdropImagePaths { get; set; }

        public List<Poster> BannersPaths { get; set; }

        public List<DataProviderId> ProvidersId { get; set; }

        /// <summary>
        /// Modifies this instance in place and returns it, so calls can be chained.
        /// </summary>
        public Item UpdateItem(Item newItem)
        {
            ProvidersUtil.UpdateItem(this, newItem);
            return this;
        }
    }
}
