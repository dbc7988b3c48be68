/*
 * Builds paths under the user's application data folder. Each folder property creates its
 * directory on every read, so callers can write into it straight away. The two file properties
 * create only the app data folder, through AppDataPath, and never the file itself.
 */
using System;
using System.IO;

namespace mveEngine
{
    public static class ApplicationPaths
    {
        public static string AppDataPath
        {
            get { return Folder(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MetaVideoEditorEvolved")); }
        }

        public static string AppCachePath
        {
            // Reading this first evaluates AppDataPath, so both directory levels are created if
            // missing.
            get { return Folder(Path.Combine(AppDataPath, "Cache")); }
        }

        public static string AppImageCachePath
        {
            get { return Folder(Path.Combine(AppDataPath, "ImageCache")); }
        }

        public static string AppPluginPath
        {
            get { return Folder(Path.Combine(AppDataPath, "Plugins")); }
        }

        public static string AppPluginOptionsPath
        {
            get { return Folder(Path.Combine(AppDataPath, "PluginOptions")); }
        }

        public static string AppLogPath
        {
            get { return Folder(Path.Combine(AppDataPath, "Logs")); }
        }

        public static string AppConfigFile
        {
            // Holds the serialized Config; Config.Instance reads it and every Config setter
            // rewrites it.
            get { return Path.Combine(AppDataPath, "config.bin"); }
        }

        public static string AppCatalogFile
        {
            get { return Path.Combine(AppDataPath, "plugins.xml"); }
        }

        /// <summary>
        /// CreateDirectory does nothing when the directory already exists, so repeated reads are
        /// harmless.
        /// </summary>
        private static string Folder(string path)
        {
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
