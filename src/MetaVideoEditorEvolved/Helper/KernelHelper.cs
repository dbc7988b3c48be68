/*
 * Adapts the UI to the mveEngine kernel by turning the kernel's tree nodes into UI media items and
 * passing selection, save, search, cache and trailer requests through to Kernel.Instance. Items
 * edited by the UI are matched back to engine items by Id string, sometimes in
 * KernelSessionManager.SessionInstance.RealKernel and sometimes in Kernel.Instance, so the same Id
 * must exist in the list being searched. Item metadata is stored in the application cache folder
 * as one serialized file per Id, written by LoadLocalDataAndSaveToCache and read back by
 * LoadItemFromCache. Trailers are downloaded into the configured trailer folder and can be played
 * or transcoded by starting the configured VLC executable.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows.Forms;
using MetaVideoEditorEvolved.UI;
using MetaVideoEditorEvolved.UI.Entity;
using mveEngine;

namespace MetaVideoEditorEvolved.Helper
{
    public class KernelHelper : IKernelHelper
    {
        #region IKernelHelper Members

        /// <summary>
        /// Builds one UI item per top-level kernel node; CreateItem recurses, so each returned item
        /// already holds its whole subtree.
        /// </summary>
        public List<Entity.MediaItem> RetrieveMainNodesAsMediaItems()
        {
            var mediaItems = new List<Entity.MediaItem>();

            foreach (TreeNode element in Kernel.Instance.ItemCollection.MainNodes)
                mediaItems.Add(CreateItem(element));

            return mediaItems;
        }

        public string ValidateModifiedItemCollection()
        {
            return string.Empty;
        }

        /// <summary>
        /// Collects limit violations as text, returning an empty string when there are none. For
        /// example, with MaxBdSaved at 3 and four checked backdrops, the "MaxBackdropsExceeded"
        /// text followed by the title is appended. More than one checked poster adds the
        /// "MaxPosterExceeded" text too. Messages are joined with no separator.
        /// </summary>
        public string ValidateItem(VideoMediaElement itemToValidate)
        {
            var response = new StringBuilder();

            if (itemToValidate.Backdrops.Any())
            {
                var bds = itemToValidate.Backdrops.Where(backdrop => backdrop.Checked);
                if (bds.Count() > Config.Instance.MaxBdSaved) response.Append(GetString("MaxBackdropsExceeded") + itemToValidate.Title);
            }


            if (itemToValidate.Posters.Any())
            {
                var posters = itemToValidate.Posters.Where(images => images.Checked);
                if (posters.Count() > 1) response.Append(GetString("MaxPosterExceeded") + itemToValidate.Title);
            }

            return response.ToString();
        }

        /// <summary>
        /// Applies the same checks to the engine item behind a UI item. An item with no engine
        /// item, such as an untagged folder node, and null image lists are treated as having
        /// nothing to report.
        /// </summary>
        public string ValidateItem(Entity.MediaItem itemToValidate)
        {
            if (itemToValidate.MveItem == null) return string.Empty;
            var response = new StringBuilder();

            if (itemToValidate.MveItem.BackdropImagePaths != null && itemToValidate.MveItem.BackdropImagePaths.Any())
            {
                var bds = itemToValidate.MveItem.BackdropImagePaths.Where(backdrop => backdrop.Checked);
                if (bds.Count() > Config.Instance.MaxBdSaved) response.Append(GetString("MaxBackdropsExceeded") + itemToValidate.MveItem.Title);
            }


            if (itemToValidate.MveItem.ImagesPaths != null && itemToValidate.MveItem.ImagesPaths.Any())
            {
                var posters = itemToValidate.MveItem.ImagesPaths.Where(images => images.Checked);
                if (posters.Count() > 1) response.Append(GetString("MaxPosterExceeded") + itemToValidate.MveItem.Title);
            }

            return response.ToString();
        }

        /// <summary>
        /// A null selection is ignored and leaves the previous selection in place; otherwise both
        /// the selected engine item and its tree node are set, so they stay in step.
        /// </summary>
        public void SetSelectedItem(Entity.MediaItem selectedItem)
        {
            if (selectedItem != null)
            {
                Kernel.Instance.ItemCollection.SelectedItem = selectedItem.MveItem;
                Kernel.Instance.ItemCollection.SelectedNode = selectedItem.ToTreeNode();
            }
        }

        /// <summary>
        /// Each file that cannot be deleted is skipped without an error, so one locked file does
        /// not stop the rest of the cache from being cleared. Subfolders are not touched.
        /// </summary>
        public void ClearCache()
        {
            var cache = new DirectoryInfo(ApplicationPaths.AppCachePath);
            foreach (var file in cache.GetFiles())
            {
                try
                {
                    File.Delete(file.FullName);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Runs the engine's automatic search on the item, then returns the matching entry from the
        /// item list by Id. First throws if no entry has that Id.
        /// </summary>
        public Item AutoSearchMediaItem(Entity.MediaItem itemToSearch)
        {
            var mveItem = itemToSearch.MveItem;
            Kernel.Instance.ItemCollection.AutoSearchItem(mveItem);
            var itemToUpdate = Kernel.Instance.ItemCollection.ItemsList.Where(item => item.Id == itemToSearch.MediaId.ToString());
            return itemToUpdate.First();
        }

        /// <summary>
        /// The engine item to search is taken from the session's real kernel, while the result is
        /// read from Kernel.Instance, so both lists must contain an item with this Id or First
        /// throws.
        /// </summary>
        public Item AutoSearchMediaItem(VideoMediaElement itemToSearch)
        {
            var originalMveItem = KernelSessionManager.SessionInstance.RealKernel.ItemCollection.ItemsList.First(i => i.Id == itemToSearch.Id.ToString());
            Kernel.Instance.ItemCollection.AutoSearchItem(originalMveItem);
            var itemToUpdate = Kernel.Instance.ItemCollection.ItemsList.Where(item => item.Id == itemToSearch.Id.ToString());
            return itemToUpdate.First();
        }

        /// <summary>
        /// A node whose Tag holds an Id string is matched to its engine item, and the engine type
        /// chooses the UI subclass, for example an Episode gives an EpisodeMediaItem. A node
        /// without a tag becomes a FolderMediaItem with no engine item and no MediaId. The node's
        /// Name is used for every item, and children are converted the same way recursively.
        /// </summary>
        private Entity.MediaItem CreateItem(TreeNode element)
        {
            Entity.MediaItem item = null;
            var guidStr = element.Tag as string;
            if (!string.IsNullOrEmpty(guidStr))
            {
                var mveItem = Kernel.Instance.ItemCollection.ItemsList.Where(candidate => candidate.Id == guidStr).FirstOrDefault();
                switch (mveItem.Type)
                {
                    case(mveEngine.Entity.Movie):
                        item = new Entity.MovieMediaItem();
                        break;
                    case(mveEngine.Entity.Serie):
                        item = new Entity.SerieMediaItem();
                        break;
                    case(mveEngine.Entity.Season):
                        item = new Entity.SeasonMediaItem();
                        break;
                    case(mveEngine.Entity.Episode):
                        item = new Entity.EpisodeMediaItem();
                        break;
                    case(mveEngine.Entity.Folder):
                        item = new Entity.FolderMediaItem();
                        break;
                }
                // The tag string is parsed as a Guid here, so a tag that is not in Guid form
                // throws.
                item.MediaId = new Guid(guidStr);
                item.MveItem = mveItem;
            }
            else item = new Entity.FolderMediaItem();

            item.Name = element.Name;
            foreach (TreeNode child in element.Nodes) item.Childs.Add(CreateItem(child));

            return item;
        }

        public string GetString(string key)
        {
            return Kernel.Instance.GetString(key);
        }

        public void SaveItem(Entity.MediaItem item)
        {            
            Kernel.Instance.ItemCollection.SaveItem(item.MveItem);
        }

        /// <summary>
        /// Saves the engine item that shares this element's Id, found in the session's real kernel,
        /// rather than anything built from the element itself.
        /// </summary>
        public void SaveItem(VideoMediaElement item)
        {
            var originalMveItem = KernelSessionManager.SessionInstance.RealKernel.ItemCollection.ItemsList.First(i => i.Id == item.Id.ToString());
            Kernel.Instance.ItemCollection.SaveItem(originalMveItem);
        }

        public void ClearCheckedItems()
        {
            Kernel.Instance.ItemCollection.CheckedItems.Clear();
        }

        /// <summary>
        /// Replaces the whole item collection with a fresh one built from the configured root
        /// folders.
        /// </summary>
        public void ReloadItemCollection()
        {
            Kernel.Instance.ItemCollection = new ItemCollection(Config.Instance.RootFolders);
        }
        #endregion

        #region IKernelHelperMetaEditor methods

        public void RefreshData()
        {
            Kernel.Instance.ItemCollection.RefreshData();
        }

        /// <summary>
        /// Reads the file named by the Id in the cache folder, the same path
        /// LoadLocalDataAndSaveToCache writes to. The locally cached copies of the primary image
        /// and primary backdrop are deleted before the item is returned.
        /// </summary>
        public Item LoadItemFromCache(string id)
        {            
            var item = (Item)Serializer.Deserialization(Path.Combine(ApplicationPaths.AppCachePath, id));
            if(item.PrimaryImage != null && !string.IsNullOrEmpty(item.PrimaryImage.Image)) ImageUtil.DeleteLocalCacheImage(item.PrimaryImage.Image);
            if(item.PrimaryBackdrop != null && !string.IsNullOrEmpty(item.PrimaryBackdrop.Image)) ImageUtil.DeleteLocalCacheImage(item.PrimaryBackdrop.Image);            
            return item;
        }

        public void UpdateLocalItemWithOptionsFromPlugin(Item localItem, Item fetchedItem)
        {
            ProvidersUtil.UpdateItem(localItem, fetchedItem);
        }

        public void InitKernel()
        {
            Kernel.Init();
        }

        public int ItemCount()
        {
            return Kernel.Instance.ItemCollection.ItemsList.Count;
        }


        /// <summary>
        /// A null item is ignored. Otherwise local metadata is fetched into the item, its cached
        /// primary image and backdrop files are deleted, and the item is serialized under its Id so
        /// LoadItemFromCache can find it later.
        /// </summary>
        public void LoadLocalDataAndSaveToCache(Item item)
        {
            if (item != null)
            {
                ProvidersUtil.LocalFetch(item);
                if (item.PrimaryImage != null && !string.IsNullOrEmpty(item.PrimaryImage.Image)) ImageUtil.DeleteLocalCacheImage(item.PrimaryImage.Image);
                if (item.PrimaryBackdrop != null && !string.IsNullOrEmpty(item.PrimaryBackdrop.Image)) ImageUtil.DeleteLocalCacheImage(item.PrimaryBackdrop.Image);
                var itemPath = Path.Combine(ApplicationPaths.AppCachePath, item.Id);
                Serializer.Serialization(itemPath, item);
            }
        }

        public string DownloadTrailer(string trailerFile, Entity.MediaItem item)
        {
            return DownloadAndConvertTrailerFile(trailerFile, item, false, VideoType.None);
        }

        /// <summary>
        /// Does nothing when the configured VLC path has no file. Quotes are stripped from the
        /// trailer path and the result is wrapped in quotes, so a path with spaces reaches VLC as
        /// one argument; a null trailer becomes an empty quoted argument.
        /// </summary>
        public void PlayTrailer(string trailer)
        {
            if (File.Exists(Config.Instance.VlcPath))
            {
                var p = new Process
                            {
                                StartInfo =
                                    {
                                        FileName = Config.Instance.VlcPath,                                         
                                        Arguments = "\"" + (trailer ?? string.Empty).Replace("\"", string.Empty) + "\""
                                    }
                            };
                p.Start();
            }
        }

        public string DownloadAndConvertTrailer(string trailerFile, Entity.MediaItem item, VideoType format)
        {
            return DownloadAndConvertTrailerFile(trailerFile, item, true, format);

        }


        /// <summary>
        /// Downloads the trailer URL into the trailer folder under its own file name, for example a
        /// URL ending in clip.mov becomes TrailerPath\clip.mov. Without conversion that local path
        /// is returned; any failure is logged and rethrown to the caller.
        /// </summary>
        private string DownloadAndConvertTrailerFile(string trailerFile, Entity.MediaItem item, bool convert, VideoType format)
        {
            Logger.LoggerInstance.ReportVerbose("Start downloading trailer " + trailerFile);

            try
            {
                //Create trailer dir
                if (!Directory.Exists(Config.Instance.TrailerPath)) Directory.CreateDirectory(Config.Instance.TrailerPath);

                var index = 0;
                for (int i=0; i < item.MveItem.TrailerFiles.Count; i++)
                {
                    if (item.MveItem.TrailerFiles[i] == trailerFile) { index = i; break; }
                }
                var file = Path.GetFileName(trailerFile);
                
                var path = Path.Combine(Config.Instance.TrailerPath, file);
                var wclient = new WebClient();
                wclient.DownloadFile(trailerFile, path);
                Logger.LoggerInstance.ReportVerbose("Trailer " + trailerFile + " downloaded successfully");
                // VLC is started to transcode the file and is not waited on, so the returned path
                // may not yet hold a complete file when this method returns.
                if (convert)
                {
                    var newPath = string.Empty;
                    var Exproc = new Process();
                    Exproc.StartInfo.CreateNoWindow = false;
                    Exproc.StartInfo.UseShellExecute = true;
                    // The working directory is the VLC path with its file name removed, for
                    // example C:\VLC\vlc.exe gives C:\VLC\.
                    Exproc.StartInfo.WorkingDirectory = Config.Instance.VlcPath.Replace(Path.GetFileName(Config.Instance.VlcPath), string.Empty);
                    Exproc.StartInfo.FileName = Config.Instance.VlcPath;
                    if (format == VideoType.Mpg)
                        {
                            newPath = path.Replace(Path.GetExtension(path), ".mpg");
                            Exproc.StartInfo.Arguments = "\"" + path + "\" --sout=#transcode{" + "vcodec=mp2v,vb=4096,acodec=mp2a,ab=192,scale=1,channels=2,deinterlace,audio-sync}" +
                                                     ":standard{access=file,dst=\"" + newPath + "\",mux=ps} vlc://quit";
                        }
                    if (format == VideoType.Ts)
                        {
                            // Same swap for a transport stream, for example clip.mov becomes
                            // clip.ts, encoded with h264 video and mp3 audio.
                            newPath = path.Replace(Path.GetExtension(path), ".ts");
                            Exproc.StartInfo.Arguments = "\"" + path + "\" --sout=#transcode{" + "vcodec=h264,acodec=mp3}" +
                                                     ":standard{access=file,dst=\"" + newPath + "\",mux=ts} vlc://quit";
                        }
                    Exproc.Start();
                    return newPath;
                }
                else return path;
            }
            catch (Exception ex)
            {
                Logger.LoggerInstance.ReportException("Error downloading " + trailerFile, ex);
                throw;
            }

        }

        /// <summary>
        /// Assigns each listed metadata property from the cached item to the new item. Id is not in
        /// the list, so newItem keeps its own identity.
        /// </summary>
        public void CopyDataFromCache(Item newItem, Item itemFromCache)
        {
            newItem.Actors = itemFromCache.Actors;
            newItem.AspectRatio = itemFromCache.AspectRatio;
            newItem.BackdropImagePaths = itemFromCache.BackdropImagePaths;
            newItem.BannersPaths = itemFromCache.BannersPaths;
            newItem.Countries = itemFromCache.Countries;
            newItem.Crew = itemFromCache.Crew;
            newItem.DateAdded = itemFromCache.DateAdded;
            newItem.EpisodeNumber = itemFromCache.EpisodeNumber;
            newItem.Genres = itemFromCache.Genres;
            newItem.HasChanged = itemFromCache.HasChanged;
            newItem.ImagesPaths = itemFromCache.ImagesPaths;
            newItem.Mediatype = itemFromCache.Mediatype;
            newItem.MetadataLocation = itemFromCache.MetadataLocation;
            newItem.MPAARating = itemFromCache.MPAARating;
            newItem.OriginalTitle = itemFromCache.OriginalTitle;
            newItem.Overview = itemFromCache.Overview;
            newItem.Path = itemFromCache.Path;
            newItem.PrimaryBackdrop = itemFromCache.PrimaryBackdrop;
            newItem.PrimaryBanner = itemFromCache.PrimaryBanner;
            newItem.PrimaryImage = itemFromCache.PrimaryImage;
            newItem.ProvidersId = itemFromCache.ProvidersId;
            newItem.Rating = itemFromCache.Rating;
            newItem.RunningTime = itemFromCache.RunningTime;
            newItem.SeasonNumber = itemFromCache.SeasonNumber;
            newItem.SeriesName = itemFromCache.SeriesName;
            newItem.SortTitle = itemFromCache.SortTitle;
            newItem.Studios = itemFromCache.Studios;
            newItem.Title = itemFromCache.Title;
            newItem.TagLines = itemFromCache.TagLines;
            newItem.TrailerFiles = itemFromCache.TrailerFiles;
            newItem.Type = itemFromCache.Type;
            newItem.VideoFiles = itemFromCache.VideoFiles;
            newItem.Watched = itemFromCache.Watched;
            newItem.Year = itemFromCache.Year;
        }

        /// <summary>
        /// Flattens the sequence each top-level item yields through AsEnumerable, skips items with
        /// no engine item, and returns each distinct Mediatype once.
        /// </summary>
        public Collection<string> ExtractAvailableMediaTypes()
        {
            var query = RetrieveMainNodesAsMediaItems().Select(media => new { medias = media.AsEnumerable() }).SelectMany(a => a.medias, (a, m) => new { a, m }).Where(a => a.m.MveItem != null).Select(a => a.m.MveItem.Mediatype).Distinct();
            return new Collection<string>(query.ToList());
        }

        public Item ClearMetadata(Item mediaItem)
        {
            var newItem = new Item
                              {
                                  Title = mediaItem.Title,
                                  OriginalTitle = mediaItem.Title,
                                  Path = mediaItem.Path,
                                  MetadataLocation = mediaItem.MetadataLocation,
                                  Id = mediaItem.Id,
                                  EpisodeNumber = mediaItem.EpisodeNumber,
                                  SeasonNumber = mediaItem.SeasonNumber,
                                  PrimaryImage = mediaItem.PrimaryImage,
                                  ImagesPaths = mediaItem.ImagesPaths,
                                  PrimaryBackdrop = mediaItem.PrimaryBackdrop,
                                  PrimaryBanner = mediaItem.PrimaryBanner,
                                  BackdropImagePaths = mediaItem.BackdropImagePaths,
                                  BannersPaths = mediaItem.BannersPaths,
                                  TrailerFiles = new ObservableCollection<string>(mediaItem.TrailerFiles.Where(trailer => trailer.IndexOf("http://") == -1).ToList()),
                                  HasChanged = true
                              };
            return newItem;
        }

        /// <summary>
        /// Finds the engine item with the same Id in the session's real kernel and copies newItem's
        /// metadata onto it through CopyDataFromCache. First throws if no item matches.
        /// </summary>
        public void SyncItemToEngine(Item newItem)
        {
            var originalMveItem = KernelSessionManager.SessionInstance.RealKernel.ItemCollection.ItemsList.First(i => i.Id == newItem.Id);
            CopyDataFromCache(originalMveItem, newItem);
        }

        #endregion

    }
}
