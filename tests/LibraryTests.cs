/*
 * Tests of KernelHelper and engine services: the media tree built from the folder, selection and
 * checked items, reloading, validation of checked images, the item cache, settings saved on set,
 * the main-data editing view model and logging. Most tests open the library without plugins, so
 * items hold only what the folder scan gives. Flags turned on in the Config singleton are set back
 * to false afterwards, as later tests share it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using MetaVideoEditorEvolved.Entity;
using MetaVideoEditorEvolved.Messages;
using MetaVideoEditorEvolved.ViewModel;
using GalaSoft.MvvmLight.Messaging;
using mveEngine;
using Xunit;

namespace MetaVideoEditorEvolved.Tests
{
    public class LibraryTests : EngineTest
    {
        [Fact]
        public void OpenLibraryGivesTheTreeOfTheMediaFolder()
        {
            this.OpenLibrary(false);

            // The single root is the Media folder itself, a plain folder with no engine item.
            var root = this.Helper.RetrieveMainNodesAsMediaItems().Single();
            Assert.IsType<FolderMediaItem>(root);
            Assert.Null(root.MveItem);
            // Children are expected in name order.
            Assert.Equal(new[] { "Alien", "Classics", "Lost" }, root.Childs.Select(c => c.Name));
            // Alien's folder holds one video, so it becomes a movie whose engine path is the
            // folder and whose video list holds the file.
            var alien = Assert.IsType<MovieMediaItem>(root.Childs[0]);
            Assert.Equal(Path.Combine(this.Media, "Alien"), alien.MveItem.Path);
            Assert.Equal(mveEngine.Entity.Movie, alien.MveItem.Type);
            Assert.Equal(new[] { Path.Combine(this.Media, "Alien/alien.avi") }, alien.MveItem.VideoFiles);
            // The engine Id is the tree's MediaId written as a string.
            Assert.Equal(alien.MediaId.ToString(), alien.MveItem.Id);
            // Classics holds only a subfolder, so it stays a folder with the Metropolis movie
            // inside; Lost becomes a series, Season 1 a season, and each video an episode titled
            // by its file name without extension.
            Assert.IsType<MovieMediaItem>(Assert.IsType<FolderMediaItem>(root.Childs[1]).Childs.Single());
            var season = Assert.IsType<SeasonMediaItem>(Assert.IsType<SerieMediaItem>(root.Childs[2]).Childs.Single());
            Assert.Equal(new[] { "Lost 1x01", "Lost 1x02" }, season.Childs.Select(e => Assert.IsType<EpisodeMediaItem>(e).MveItem.Title));
            Assert.Equal(7, this.Helper.ItemCount());

            // Selecting sets both the engine's selected item and its selected node, whose Tag
            // holds the engine id.
            this.Helper.SetSelectedItem(alien);
            Assert.Same(alien.MveItem, Kernel.Instance.ItemCollection.SelectedItem);
            Assert.Equal(alien.MveItem.Id, Kernel.Instance.ItemCollection.SelectedNode.Tag);
            // Added directly to the engine list, then cleared through the helper.
            Kernel.Instance.ItemCollection.CheckedItems.Add(alien.MveItem);
            this.Helper.ClearCheckedItems();
            Assert.Empty(Kernel.Instance.ItemCollection.CheckedItems);

            this.MakeFile("Brazil/brazil.mkv");
            // The reload picks up the new folder, raising the count from 7 to 8, and keeps Alien's
            // MediaId.
            this.Helper.ReloadItemCollection();
            Assert.Equal(8, this.Helper.ItemCount());
            Assert.Equal(alien.MediaId, this.Find("Alien").MediaId);
        }

        [Fact]
        public void ValidateItemReportsTooManyCheckedImages()
        {
            this.OpenLibrary(false);
            // With the cap at 1, two checked backdrops are one too many; the later check shows two
            // checked posters are too many as well.
            Config.Instance.MaxBdSaved = 1;
            var alien = this.Find("Alien");
            var element = new UI.Entity.MovieMediaItem { Title = "Alien" };
            // ValidateItem takes either a tree item or a UI entity and gives an empty string when
            // nothing is over the limit.
            Assert.Empty(this.Helper.ValidateItem(alien));
            Assert.Empty(this.Helper.ValidateItem(element));

            alien.MveItem.BackdropImagePaths = new List<Poster> { new Poster { Checked = true }, new Poster { Checked = true } };
            alien.MveItem.ImagesPaths = new List<Poster> { new Poster { Checked = true }, new Poster { Checked = false } };
            element.Backdrops = new ObservableCollection<Poster>(alien.MveItem.BackdropImagePaths);
            element.Posters = new ObservableCollection<Poster>(alien.MveItem.ImagesPaths);
            // The message is the localized text followed directly by the title; one checked poster
            // of two stays within the limit.
            var tooManyBackdrops = Kernel.Instance.GetString("MaxBackdropsExceeded") + "Alien";
            Assert.Equal(tooManyBackdrops, this.Helper.ValidateItem(alien));
            Assert.Equal(tooManyBackdrops, this.Helper.ValidateItem(element));

            alien.MveItem.ImagesPaths[1].Checked = true;
            // Both messages are joined, backdrops first.
            Assert.Equal(tooManyBackdrops + Kernel.Instance.GetString("MaxPosterExceeded") + "Alien", this.Helper.ValidateItem(alien));
        }

        [Fact]
        public void ItemCacheKeepsTheItemsValues()
        {
            this.OpenLibrary(false);
            var alien = this.Find("Alien").MveItem;
            alien.Overview = "In space no one can hear you scream.";
            // One web URL and one local path, to see which trailers ClearMetadata keeps.
            alien.TrailerFiles = new ObservableCollection<string> { "http://127.0.0.1/alien.mov", "/trailers/alien.mov" };
            this.Helper.LoadLocalDataAndSaveToCache(alien);
            // The cache file is named by the item Id under AppCachePath.
            Assert.True(File.Exists(Path.Combine(ApplicationPaths.AppCachePath, alien.Id)));

            var cached = this.Helper.LoadItemFromCache(alien.Id);
            Assert.Equal(alien.Overview, cached.Overview);
            var copy = new Item();
            // CopyDataFromCache fills an empty item with the cached values, path included.
            this.Helper.CopyDataFromCache(copy, cached);
            Assert.Equal(alien.Overview, copy.Overview);
            Assert.Equal(alien.Path, copy.Path);

            // The cleared item keeps the Id and the local trailer path but drops the overview and
            // the http URL; SyncItemToEngine carries the cleared overview into the engine's item.
            var cleared = this.Helper.ClearMetadata(alien);
            Assert.Equal(new[] { "/trailers/alien.mov" }, cleared.TrailerFiles);
            Assert.Null(cleared.Overview);
            Assert.Equal(alien.Id, cleared.Id);
            this.Helper.SyncItemToEngine(cleared);
            Assert.Null(alien.Overview);

            this.Helper.ClearCache();
            Assert.Empty(Directory.GetFiles(ApplicationPaths.AppCachePath));
        }

        [Fact]
        public void SettingsAreSavedWhenSet()
        {
            // Config writes AppConfigFile as each property is set, so the file is read back
            // without an explicit save.
            Config.Instance.RootFolders = new List<string> { this.Media };
            Config.Instance.MaxBdSaved = 5;
            Config.Instance.MoviePattern = "%t (%y)";
            Config.Instance.IsFirstRun = false;
            Config.Instance.useProxy = true;
            try
            {
                var read = (Config)Serializer.Deserialization(ApplicationPaths.AppConfigFile);
                Assert.Equal(new[] { this.Media }, read.RootFolders);
                Assert.Equal(5, read.MaxBdSaved);
                Assert.Equal("%t (%y)", read.MoviePattern);
                Assert.False(read.IsFirstRun);
                Assert.True(read.useProxy);
            }
            finally
            {
                Config.Instance.useProxy = false;
            }
        }

        [Fact]
        public void EditMainDataWritesTheFieldsAndCloses()
        {
            this.OpenLibrary(false);
            var alien = this.Find("Alien");
            alien.MveItem.Overview = "In space.";
            alien.MveItem.RunningTime = 117;
            alien.MveItem.Mediatype = "DVD";
            this.Find("Lost 1x01").MveItem.Mediatype = "Mkv";
            var closed = new List<CloseMessage>();
            Messenger.Default.Register<CloseMessage>(this, closed.Add);

            var vm = new EditMainDataWindowVM(alien);
            Assert.Equal("Alien", vm.Title);
            Assert.Equal("In space.", vm.Overview);
            Assert.Equal(117, vm.RunningTime);
            Assert.Equal("DVD", vm.MediaType);
            // The list is compared after dropping its null entries.
            Assert.Equal(new[] { "DVD", "Mkv", "Blu-ray", "CD" }, vm.AvailableMediaTypes.Where(type => type != null));
            // Accept stays disabled until a field differs from the item.
            Assert.False(vm.AcceptChangeCommand.CanExecute(null));

            vm.Title = "Alien (1979)";
            vm.RunningTime = 116;
            Assert.True(vm.AcceptChangeCommand.CanExecute(null));
            // Accepting writes the title and running time into the engine item, renames the tree
            // node, marks the item changed and sends a CloseMessage for this window.
            vm.AcceptChangeCommand.Execute(null);
            Assert.Equal("Alien (1979)", alien.MveItem.Title);
            Assert.Equal("Alien (1979)", alien.Name);
            Assert.Equal(116, alien.MveItem.RunningTime);
            Assert.True(alien.MveItem.HasChanged);
            Assert.Equal(WindowType.EditMainData, closed.Single().WindowToClose);
        }

        [Fact]
        public void LoggerWritesVerboseLinesOnlyWithTraceLogging()
        {
            // With trace logging off a verbose line is dropped, while exceptions are logged with
            // their message either way.
            Config.Instance.EnableTraceLogging = false;
            Logger.LoggerInstance.ReportVerbose("hidden line");
            Logger.LoggerInstance.ReportException("error line", new InvalidOperationException("boom"));
            Config.Instance.EnableTraceLogging = true;
            Logger.LoggerInstance.ReportVerbose("shown line");
            // Turned off again so later tests start without trace logging.
            Config.Instance.EnableTraceLogging = false;

            var log = File.ReadAllText(Logger.LogFile);
            Assert.DoesNotContain("hidden line", log);
            Assert.Contains("error line", log);
            Assert.Contains("boom", log);
            Assert.Contains("shown line", log);
        }
    }
}
