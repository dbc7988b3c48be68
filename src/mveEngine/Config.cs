/*
 * Persistent application settings held in one lazily created singleton. The first Instance read
 * deserializes the config file from app data if it exists, otherwise it builds a new object with
 * the field defaults. Every setter stores its value and then reserializes the whole object, so
 * each assignment costs a file write. Changes made in place to the RootFolders list are not
 * written until some setter runs.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace mveEngine
{
    /// <summary>
    /// The attribute lets the whole object, private fields included, go through Serializer.
    /// </summary>
    [Serializable]
    public class Config
    {
        /// <summary>
        /// Set on the first Instance read and reused for the rest of the process.
        /// </summary>
        private static Config instance;
        private List<string> rootFolders = new List<string>();
        private int maxBdSaved = 3;
        private string vlcPath = "/usr/bin/vlc";
        /// <summary>
        /// This initializer reads AppDataPath, which creates the app data folder whenever a new
        /// Config is built.
        /// </summary>
        private string trailerPath = Path.Combine(ApplicationPaths.AppDataPath, "Trailers");
        private bool proxy;
        /// <summary>
        /// Starts true. The example program sets it to false after installing plugins.
        /// </summary>
        private bool isFirstRun = true;
        private bool enableTraceLogging;
        /// <summary>
        /// Read by ProvidersUtil.UpdateItem. When true, fetched values only fill properties that
        /// are still empty on the local item.
        /// </summary>
        private bool addMissingData;
        /// <summary>
        /// Semicolon-separated list. FileUtil.GetVideoFiles lowercases it and also splits on commas
        /// and spaces. Each entry must keep its leading dot, because it is compared with
        /// Path.GetExtension.
        /// </summary>
        private string filmExtension = ".avi;.divx;.iso;.m2ts;.m4v;.mkv;.mov;.mp4;.mpeg;.mpg;.ogm;.ts;.vob;.wmv";
        private int minBackdropWidth;
        private string background = "wmc";
        private bool fullscreenMode;
        private bool useTreeColor;
        private bool renameEpisodes;
        private bool renameMovies;
        private bool renameSeasons;
        private bool renameSeries;
        private bool removeAccents;
        private string episodePattern;
        private string moviePattern;
        private string seasonPattern;
        private string seriesPattern;
        private string updateSource = string.Empty;

        public static Config Instance
        {
            get
            {
                if (instance == null)
                {
                    // The cast throws if the file holds another type. A new Config is not saved
                    // until one of its setters runs.
                    instance = File.Exists(ApplicationPaths.AppConfigFile) ? (Config)Serializer.Deserialization(ApplicationPaths.AppConfigFile) : new Config();
                }

                return instance;
            }
        }

        public List<string> RootFolders
        {
            get { return this.rootFolders; }
            // Replacing the list saves it. Adding to the list the getter returns does not.
            set { this.rootFolders = value; this.Save(); }
        }

        public int MaxBdSaved
        {
            get { return this.maxBdSaved; }
            set { this.maxBdSaved = value; this.Save(); }
        }

        public string VlcPath
        {
            get { return this.vlcPath; }
            set { this.vlcPath = value; this.Save(); }
        }

        public string TrailerPath
        {
            get { return this.trailerPath; }
            set { this.trailerPath = value; this.Save(); }
        }

        public bool useProxy
        {
            get { return this.proxy; }
            set { this.proxy = value; this.Save(); }
        }

        /// <summary>
        /// Like every setter here, assigning saves the whole config right away.
        /// </summary>
        public bool IsFirstRun
        {
            get { return this.isFirstRun; }
            set { this.isFirstRun = value; this.Save(); }
        }

        public bool EnableTraceLogging
        {
            get { return this.enableTraceLogging; }
            set { this.enableTraceLogging = value; this.Save(); }
        }

        public bool AddMissingData
        {
            get { return this.addMissingData; }
            set { this.addMissingData = value; this.Save(); }
        }

        public string FilmExtension
        {
            get { return this.filmExtension; }
            set { this.filmExtension = value; this.Save(); }
        }

        public int MinBackdropWidth
        {
            get { return this.minBackdropWidth; }
            set { this.minBackdropWidth = value; this.Save(); }
        }

        public string Background
        {
            get { return this.background; }
            set { this.background = value; this.Save(); }
        }

        public bool FullscreenMode
        {
            get { return this.fullscreenMode; }
            set { this.fullscreenMode = value; this.Save(); }
        }

        public bool UseTreeColor
        {
            get { return this.useTreeColor; }
            set { this.useTreeColor = value; this.Save(); }
        }

        public bool RenameEpisodes
        {
            get { return this.renameEpisodes; }
            set { this.renameEpisodes = value; this.Save(); }
        }

        public bool RenameMovies
        {
            get { return this.renameMovies; }
            set { this.renameMovies = value; this.Save(); }
        }

        public bool RenameSeasons
        {
            get { return this.renameSeasons; }
            set { this.renameSeasons = value; this.Save(); }
        }

        public bool RenameSeries
        {
            get { return this.renameSeries; }
            set { this.renameSeries = value; this.Save(); }
        }

        public bool RemoveAccents
        {
            get { return this.removeAccents; }
            set { this.removeAccents = value; this.Save(); }
        }

        public string EpisodePattern
        {
            get { return this.episodePattern; }
            set { this.episodePattern = value; this.Save(); }
        }

        public string MoviePattern
        {
            get { return this.moviePattern; }
            set { this.moviePattern = value; this.Save(); }
        }

        public string SeasonPattern
        {
            get { return this.seasonPattern; }
            set { this.seasonPattern = value; this.Save(); }
        }

        public string SeriesPattern
        {
            get { return this.seriesPattern; }
            set { this.seriesPattern = value; this.Save(); }
        }

        public string UpdateSource
        {
            get { return this.updateSource; }
            set { this.updateSource = value; this.Save(); }
        }

        /// <summary>
        /// Reading AppConfigFile creates the app data folder first, so the write target's directory
        /// exists.
        /// </summary>
        private void Save()
        {
            Serializer.Serialization(ApplicationPaths.AppConfigFile, this);
        }
    }
}
