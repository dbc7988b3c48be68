/*
 * Drives three dialog view models on one shared UI thread: the batch auto-search, the manual
 * search and the create-media-folder dialog. The tests build files under the temporary Media
 * folder through EngineTest, run their steps inside OnUiThread, and use PumpUntil to wait for work
 * the view models report as complete later. Two of the tests collect the MvvmLight default
 * messenger's change and close messages in lists. The movie data come from the XML file that
 * OpenLibrary(true) writes and the provider stub searches. Dialogs opened by the view models are
 * answered by WinForms timers that fire on the same UI thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using MetaVideoEditorEvolved.Entity;
using MetaVideoEditorEvolved.Helper;
using MetaVideoEditorEvolved.Messages;
using MetaVideoEditorEvolved.UI.Entity;
using MetaVideoEditorEvolved.ViewModel;
using mveEngine;
using Xunit;
using MovieElement = MetaVideoEditorEvolved.UI.Entity.MovieMediaItem;

namespace MetaVideoEditorEvolved.Tests
{
    public class DialogTests : EngineTest
    {
        [Fact]
        public void MultiAutoSearchUpdatesFoundItemsThenSavesThem()
        {
            // OpenLibrary(true) installs the plugins and writes a database of Alien, Aliens and
            // the series Alien Nation, so Alien finds candidates and Metropolis finds none.
            this.OpenLibrary(true);
            var elements = new List<MediaItemBaseEntity>
                {
                    new MovieElement { Id = this.Find("Alien").MediaId, Title = "Alien" },
                    new MovieElement { Id = this.Find("Metropolis").MediaId, Title = "Metropolis" }
                };
            // The messages are gathered in lists so they can be checked after the UI thread work
            // has returned.
            var changed = new List<MediaItemChanged>();
            var closed = new List<CloseMessage>();
            Messenger.Default.Register<MediaItemChanged>(this, changed.Add);
            Messenger.Default.Register<CloseMessage>(this, closed.Add);

            OnUiThread(() =>
                {
                    // With false the items are updated but not saved, so Alien ends with
                    // HasChanged set; the later runs with true save them.
                    var search = new MultiAutoSearchVM(elements, false);
                    // ProgressValue is expected as done over total, here 2/2 for the two elements.
                    PumpUntil(() => search.IsComplete && search.ProgressValue == "2/2");
                    // Statuses follow the order of the elements: Alien matches, and Metropolis has
                    // no entry containing its title, so it ends in Error.
                    Assert.Equal(new[] { ActionStatus.Success, ActionStatus.Error }, search.Items.Select(i => i.Status).ToArray());
                    Assert.Equal("alien.jpg", search.Items[0].Item.Posters.Single().Image);
                    Assert.True(((FileMediaElement)search.Items[0].Item).HasChanged);
                    // Each item of the first run is announced once through MediaItemChanged, the
                    // failed one included.
                    Assert.Equal(search.Items, changed.Select(c => c.Item));

                    // In the run with true both items end in Success, Metropolis included, and
                    // none keeps HasChanged.
                    var save = new MultiAutoSearchVM(elements, true);
                    PumpUntil(() => save.IsComplete && save.ProgressValue == "2/2");
                    Assert.All(save.Items, i => Assert.Equal(ActionStatus.Success, i.Status));
                    Assert.All(save.Items, i => Assert.False(i.Item.HasChanged));
                    // This command sends the single CloseMessage checked at the end.
                    save.CloseCommand.Execute(null);

                    // Removing Classics, which holds the Metropolis folder, makes that item fail
                    // while Alien still succeeds.
                    Directory.Delete(Path.Combine(this.Media, "Classics"), true);
                    var failed = new MultiAutoSearchVM(elements, true);
                    PumpUntil(() => failed.IsComplete);
                    Assert.Equal(new[] { ActionStatus.Success, ActionStatus.Error }, failed.Items.Select(i => i.Status).ToArray());
                });

            // The first run accounts for two of these six messages; the two saving runs send the
            // other four.
            Assert.Equal(6, changed.Count);
            // The saver stub writes mymovies.xml in the movie folder, so the overview fetched for
            // Alien is on disk.
            Assert.Contains("In space", File.ReadAllText(Path.Combine(this.Media, "Alien/mymovies.xml")));
            Assert.Equal(WindowType.MultiAutoSearch, closed.Single().WindowToClose);
        }

        [Fact]
        public void ManualSearchUpdatesTheItemWithTheCheckedResult()
        {
            this.OpenLibrary(true);
            var alien = this.Find("Alien");
            var element = new MovieElement { Id = alien.MediaId, Title = "Alien" };
            var closed = new List<CloseMessage>();
            Messenger.Default.Register<CloseMessage>(this, closed.Add);

            OnUiThread(() =>
                {
                    // MvvmLight's DispatcherHelper captures the dispatcher of the calling thread,
                    // so it has to be initialized here on the UI thread.
                    DispatcherHelper.Initialize();
                    // The constructor searches at once with the element's title: alien matches
                    // Alien and Aliens, but not Alien Nation, whose type is a series.
                    var search = new SearchVM(element);
                    Assert.Equal(new[] { "Alien", "Aliens" }, search.SearchResults.Select(r => r.ResultItem.Title));
                    // The search must leave no WinForms form open.
                    Assert.Empty(Application.OpenForms);
                    // Confirm stays disabled while no result is checked.
                    Assert.False(search.ConfirmResultCommand.CanExecute(null));

                    search.TitleSearch = string.Empty;
                    Assert.False(search.SearchCommand.CanExecute(null));
                    // A search for aliens matches only Aliens, ignoring case; checking and
                    // confirming it copies its data into the engine item, retitles the element and
                    // marks it for update.
                    search.TitleSearch = "aliens";
                    search.SearchCommand.Execute(null);
                    search.SearchResults.Single().IsChecked = true;
                    search.ConfirmResultCommand.Execute(null);
                    Assert.Equal("This time it's war.", alien.MveItem.Overview);
                    Assert.Equal("Aliens", element.Title);
                    Assert.True(element.IsCheckedForUpdate);
                    Assert.True(element.HasChanged);
                    Assert.Equal(WindowType.Search, closed.Single().WindowToClose);

                    // The second path chooses through SearchResultSelected and UpdateItemSelected
                    // instead of the checked flag, and it overwrites the Aliens data with Alien's.
                    search.TitleSearch = "alien";
                    search.SearchCommand.Execute(null);
                    search.SearchResultSelected = search.SearchResults[0];
                    search.UpdateItemSelected();
                    Assert.Equal("Alien", element.Title);
                    Assert.Equal("In space no one can hear you scream.", alien.MveItem.Overview);
                });
        }

        [Fact]
        public void CreateMediaFolderMovesEachLooseVideoWithItsCompanions()
        {
            // Alien.avi and Brazil.mkv lie loose at the root, while metropolis.mkv already has a
            // folder; Alien.srt shares Alien.avi's base name.
            var alien = this.MakeFile("Alien.avi");
            this.MakeFile("Alien.srt");
            this.MakeFile("Brazil.mkv");
            this.MakeFile("Metropolis/metropolis.mkv");
            // Setting XDG_DESKTOP_DIR to Media in the user-dirs file under XDG_CONFIG_HOME makes
            // the first node of the folder dialog's tree the Media folder, as the Path assertion
            // checks.
            File.WriteAllText(Path.Combine(Environment.GetEnvironmentVariable("XDG_CONFIG_HOME"), "user-dirs.dirs"), "XDG_DESKTOP_DIR=\"" + this.Media + "\"\n");

            CreateMediaFolderVM vm = null;
            Timer timer = null;
            OnUiThread(() =>
                {
                    vm = new CreateMediaFolderVM();
                    Assert.False(vm.ExecuteCommand.CanExecute(null));
                    // Execute returns only once the folder dialog closes, so a timer on the same
                    // thread answers it: it picks the first node and presses the accept button.
                    timer = new Timer { Interval = 200, Enabled = true };
                    timer.Tick += (s, e) =>
                        {
                            // Stopped first so it fires once per dialog; the second phase restarts
                            // it.
                            timer.Stop();
                            var dialog = Application.OpenForms.Cast<Form>().Single();
                            var tree = dialog.Controls.OfType<TreeView>().Single();
                            tree.SelectedNode = tree.Nodes[0];
                            ((Button)dialog.AcceptButton).PerformClick();
                        };
                    vm.ChooseDirectoryCommand.Execute(null);
                    Assert.Equal(this.Media, vm.Path);
                    // Only loose videos become items, named by their base name; Metropolis already
                    // has a folder and is left out.
                    Assert.Equal(new[] { "Alien", "Brazil" }, vm.Items.Select(i => i.FolderName));
                    Assert.Equal(new[] { alien, Path.ChangeExtension(alien, ".srt") }, vm.Items[0].Files.OrderBy(f => f));

                    // The test waits for CloseCommand to become executable as the sign that the
                    // moves are done.
                    vm.ExecuteCommand.Execute(null);
                    PumpUntil(() => vm.CloseCommand.CanExecute(null));
                });

            Assert.Equal(new[] { "Alien.avi", "Alien.srt" }, Directory.GetFiles(Path.Combine(this.Media, "Alien")).Select(Path.GetFileName).OrderBy(f => f));
            Assert.True(File.Exists(Path.Combine(this.Media, "Brazil/Brazil.mkv")));
            Assert.True(File.Exists(Path.Combine(this.Media, "Metropolis/metropolis.mkv")));
            // A fresh scan of Media finds no loose video left.
            Assert.Empty(new CreateMediaFolderHelper(this.Media).GetMediaFolder());

            // Brazil/Brazil.mkv already exists from the first run, and this time a report form is
            // expected to open during Execute.
            this.MakeFile("Brazil.mkv");
            Form report = null;
            OnUiThread(() =>
                {
                    // Restarting the first timer reuses its handler to answer the folder dialog
                    // again.
                    timer.Start();
                    vm.ChooseDirectoryCommand.Execute(null);
                    var reportTimer = new Timer { Interval = 200, Enabled = true };
                    reportTimer.Tick += (s, e) =>
                        {
                            // The report may not be open yet at the first tick, so the timer keeps
                            // polling until a form appears.
                            report = Application.OpenForms.Cast<Form>().FirstOrDefault();
                            if (report != null)
                            {
                                reportTimer.Stop();
                                report.Close();
                            }
                        };
                    vm.ExecuteCommand.Execute(null);
                    PumpUntil(() => vm.CloseCommand.CanExecute(null));
                    // Stopped here too, in case no form ever appeared.
                    reportTimer.Stop();
                });

            Assert.NotNull(report);
        }
    }
}
