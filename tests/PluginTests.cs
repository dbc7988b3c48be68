/*
 * Tests of the plugin pipeline with the three stub plugins that OpenLibrary(true) installs: the
 * updater's plugin list, saved plugin options, removal, search and fetch through ProvidersUtil and
 * the helper's auto-search, and metadata written by the saver and read back by the reader. The
 * provider data come from the MOVIE_DATABASE file, which holds Alien, Aliens and the series Alien
 * Nation.
 */
using System.IO;
using System.Linq;
using mveEngine;
using Xunit;

namespace MetaVideoEditorEvolved.Tests
{
    public class PluginTests : EngineTest
    {
        [Fact]
        public void PluginsAreInstalledFromTheUpdateSourceAndRemoved()
        {
            this.OpenLibrary(true);
            // Each plugin is shown as the name, file name and type set in its stub constructor.
            Assert.Equal(
                new[] { "Movie Database|MovieDatabase.dll|Provider", "MediaBrowser Saver|MediaBrowserSaver.dll|Saver", "MediaBrowser Reader|MediaBrowserReader.dll|Local" },
                PluginSourceCollection.Instance.AvailablePlugins.Select(p => p.Name + "|" + p.FileName + "|" + p.Type));
            var saver = Kernel.Instance.Plugins.Single(p => p.Name == "MediaBrowser Saver");
            // Save persists the options, so a fresh InitKernel, which reloads the plugins, keeps
            // Order at 4.
            saver.Options.Order = 4;
            saver.Save();

            this.Helper.InitKernel();
            Assert.Equal(3, Kernel.Instance.Plugins.Count);
            saver = Kernel.Instance.Plugins.Single(p => p.Name == "MediaBrowser Saver");
            Assert.Equal(4, saver.Options.Order);

            // Deleting removes the dll from AppPluginPath; after InitKernel the saver is gone, and
            // a new OpenLibrary installs it again with Order back at 0.
            Kernel.Instance.DeletePlugin(saver);
            Assert.False(File.Exists(Path.Combine(ApplicationPaths.AppPluginPath, "MediaBrowserSaver.dll")));
            this.Helper.InitKernel();
            Assert.DoesNotContain(Kernel.Instance.Plugins, p => p.Name == "MediaBrowser Saver");
            this.OpenLibrary(true);
            Assert.Equal(0, Kernel.Instance.Plugins.Single(p => p.Name == "MediaBrowser Saver").Options.Order);
        }

        [Fact]
        public void AutoSearchFetchesTheFirstCandidate()
        {
            this.OpenLibrary(true);
            // Auto-search fetches the first candidate, Alien rather than Aliens, and marks the
            // item changed.
            var alien = this.Helper.AutoSearchMediaItem(this.Find("Alien"));
            Assert.Equal("In space no one can hear you scream.", alien.Overview);
            Assert.Equal(1979, alien.Year);
            Assert.Equal("alien.jpg", alien.ImagesPaths.Single().Image);
            Assert.True(alien.HasChanged);

            var metropolis = this.Find("Metropolis");
            // The UI entity carries only the id, which is enough to reach Metropolis's engine
            // item; with no candidate that same instance comes back unchanged.
            var unknown = this.Helper.AutoSearchMediaItem(new UI.Entity.MovieMediaItem { Id = metropolis.MediaId });
            Assert.Same(metropolis.MveItem, unknown);
            Assert.Null(unknown.Overview);
            Assert.False(unknown.HasChanged);
        }

        [Fact]
        public void SearchFindsEveryEntryOfTheTypeContainingTheTitle()
        {
            this.OpenLibrary(true);
            // The stub matches a contained title ignoring case and the same type, so alien gives
            // Alien and Aliens in file order. Candidates carry only title, year, type and provider
            // id, so Overview stays null until Fetch.
            var candidates = ProvidersUtil.FindPossible(new Item { Title = "alien", Type = mveEngine.Entity.Movie });
            Assert.Equal(new[] { "Alien", "Aliens" }, candidates.Select(c => c.Title));
            Assert.Null(candidates[1].Overview);
            // Fetch reads the provider id, here 1 for the second entry, and returns that full
            // entry.
            var aliens = ProvidersUtil.Fetch(candidates[1]);
            Assert.Equal("This time it's war.", aliens.Overview);

            var local = new Item { Id = "id", Path = "/movies/Aliens", Title = "My Aliens", Overview = string.Empty };
            // With AddMissingData on, UpdateItem fills only empty fields: the local title stays
            // and the empty overview is filled.
            Config.Instance.AddMissingData = true;
            try
            {
                local.UpdateItem(aliens);
            }
            finally
            {
                Config.Instance.AddMissingData = false;
            }

            Assert.Equal("My Aliens", local.Title);
            Assert.Equal("This time it's war.", local.Overview);
            Assert.True(local.HasChanged);
            // With AddMissingData off, the fetched title replaces the local one, while Path and Id
            // keep their local values.
            local.UpdateItem(aliens);
            Assert.Equal("Aliens", local.Title);
            Assert.Equal("/movies/Aliens", local.Path);
            Assert.Equal("id", local.Id);
        }

        [Fact]
        public void SavedMetadataIsReadBack()
        {
            this.OpenLibrary(true);
            var alien = this.Find("Alien");
            alien.MveItem.Overview = "Saved overview";
            alien.MveItem.HasChanged = true;
            // SaveItem writes through the saver stub and clears HasChanged; a movie goes to
            // mymovies.xml in its folder.
            this.Helper.SaveItem(alien);
            Assert.False(alien.MveItem.HasChanged);
            Assert.True(File.Exists(Path.Combine(this.Media, "Alien/mymovies.xml")));
            var episode = this.Find("Lost 1x02");
            episode.MveItem.Overview = "Episode overview";
            // The UI entity carries just the Id, which is enough to find the episode; it is saved
            // beside its video under the video's name with .xml.
            this.Helper.SaveItem(new UI.Entity.MovieMediaItem { Id = episode.MediaId });
            Assert.True(File.Exists(Path.Combine(this.Media, "Lost/Season 1/Lost 1x02.xml")));

            // The reload runs the reader stub, which copies the saved properties other than Id,
            // Path, MetadataLocation, VideoFiles and HasChanged into the new items.
            this.Helper.ReloadItemCollection();
            Assert.Equal("Saved overview", this.Find("Alien").MveItem.Overview);
            Assert.Equal("Episode overview", this.Find("Lost 1x02").MveItem.Overview);

            var reloaded = this.Find("Alien").MveItem;
            // With the overview cleared in memory, the cache and RefreshData still end with the
            // saved one, so they take it from the file on disk.
            reloaded.Overview = null;
            this.Helper.LoadLocalDataAndSaveToCache(reloaded);
            Assert.Equal("Saved overview", this.Helper.LoadItemFromCache(reloaded.Id).Overview);
            reloaded.Overview = null;
            this.Helper.RefreshData();
            Assert.Equal("Saved overview", reloaded.Overview);
        }
    }
}
