/*
 * Tests trailer download into the configured trailer folder from a file URI, and the reading of
 * MediaBrowser virtual folder files from the common application data folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using mveEngine;
using Xunit;

namespace MetaVideoEditorEvolved.Tests
{
    public class TrailerTests : EngineTest
    {
        [Fact]
        public void DownloadTrailerCopiesTheUrlIntoTheTrailerFolder()
        {
            this.OpenLibrary(false);
            var alien = this.Find("Alien");
            // A file URI lets the download run without network access; its content is the relative
            // path MakeFile wrote.
            var url = new Uri(this.MakeFile("web/alien-trailer.mov")).AbsoluteUri;
            alien.MveItem.TrailerFiles.Add(url);
            Config.Instance.TrailerPath = Path.Combine(this.Media, "Trailers");

            // The file keeps its name from the URL and lands in TrailerPath.
            var path = this.Helper.DownloadTrailer(url, alien);
            Assert.Equal(Path.Combine(this.Media, "Trailers/alien-trailer.mov"), path);
            Assert.Equal("web/alien-trailer.mov", File.ReadAllText(path));

            // A missing source throws WebException to the caller and also logs the URL.
            Assert.Throws<WebException>(() => this.Helper.DownloadTrailer(url + ".missing", alien));
            Assert.Contains("Error downloading " + url + ".missing", File.ReadAllText(Logger.LogFile));
        }

        [Fact]
        public void MediaBrowserFoldersComeFromTheStartupFolder()
        {
            var startupFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "MediaBrowser", "StartupFolder");
            // No MediaBrowser startup folder may exist beforehand, since the whole MediaBrowser
            // folder is deleted afterwards.
            Assert.False(Directory.Exists(startupFolder));
            Assert.Empty(FileUtil.GetMBfolders());
            Directory.CreateDirectory(startupFolder);
            try
            {
                File.WriteAllLines(Path.Combine(startupFolder, "Movies.vf"), new[] { "[Movies]", "folder: /media/movies", "folder: /media/more movies" });
                File.WriteAllLines(Path.Combine(startupFolder, "Series.vf"), new[] { "folder: /media/series" });
                File.WriteAllText(Path.Combine(startupFolder, "notes.txt"), "folder: /not/a/vf/file");
                // Only .vf files count, each folder: line gives one path, and other lines are
                // ignored; the order is not checked.
                Assert.Equal(new[] { "/media/more movies", "/media/movies", "/media/series" }, FileUtil.GetMBfolders().OrderBy(folder => folder));
            }
            finally
            {
                Directory.Delete(Path.GetDirectoryName(startupFolder), true);
            }
        }
    }
}
