/*
 * Base class for the engine tests: each test object gets a fresh temporary Media folder, deleted
 * on Dispose, a KernelHelper, and helpers that fill the folder, open it as the library and find
 * items by name. State is shared across the whole run: XDG_CONFIG_HOME points at one temporary
 * folder, the Config and Kernel singletons live on between tests, and a single background STA
 * thread running a WinForms message loop serves every OnUiThread call. The assembly attribute
 * turns off parallel test runs, which this shared state requires.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using MetaVideoEditorEvolved.Helper;
using mveEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MetaVideoEditorEvolved.Tests
{
    public abstract class EngineTest : IDisposable
    {
        /// <summary>
        /// Resolved from the test binary folder four levels up into build/UpdateSource, from which
        /// OpenLibrary(true) has the updater fetch the plugins.
        /// </summary>
        protected static readonly string UpdateSource = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../build/UpdateSource/"));

        /// <summary>
        /// xUnit creates one instance per test, so each test gets its own folder, made unique by a
        /// GUID.
        /// </summary>
        protected readonly string Media = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "mve-media-" + Guid.NewGuid())).FullName;

        protected readonly KernelHelper Helper = new KernelHelper();

        /// <summary>
        /// Lazy, so the thread starts on the first OnUiThread call and then serves all later ones.
        /// The control is created on that thread so its window handle belongs to it and Invoke
        /// marshals there; the event keeps the caller waiting until the handle exists, since Invoke
        /// fails without one.
        /// </summary>
        private static readonly Lazy<Control> UiThread = new Lazy<Control>(() =>
            {
                Control control = null;
                var ready = new ManualResetEvent(false);
                var thread = new Thread(() =>
                    {
                        control = new Control();
                        control.CreateControl();
                        ready.Set();
                        // With no form, Application.Run keeps the message loop going for the life
                        // of the process; IsBackground lets the process exit anyway.
                        Application.Run();
                    }) { IsBackground = true };
                // WinForms dialogs need a single-threaded apartment.
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                ready.WaitOne();
                return control;
            });

        static EngineTest()
        {
            // Set once per run, so every test shares this folder; DialogTests writes its user-dirs
            // file here.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "mve-appdata-" + Guid.NewGuid())).FullName);
        }

        public void Dispose()
        {
            Directory.Delete(this.Media, true);
        }

        /// <summary>
        /// Creates the parent folders as needed and writes the relative path as the content, which
        /// TrailerTests reads back to check a copy.
        /// </summary>
        protected string MakeFile(string relativePath)
        {
            var file = Path.Combine(this.Media, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, relativePath);
            return file;
        }

        protected void OpenLibrary(bool withPlugins)
        {
            this.MakeFile("Alien/alien.avi");
            this.MakeFile("Classics/Metropolis/metropolis.mkv");
            this.MakeFile("Lost/Season 1/Lost 1x01.avi");
            this.MakeFile("Lost/Season 1/Lost 1x02.mp4");
            // Set before InitKernel so the kernel starts on this test's folder.
            Config.Instance.RootFolders = new List<string> { this.Media };
            this.Helper.InitKernel();
            if (withPlugins)
            {
                // A file URI, so the plugins are read from the local build output.
                Config.Instance.UpdateSource = new Uri(UpdateSource).AbsoluteUri;
                Updater.ForceDownloadUpdateFile();
                // Plugins already installed are skipped, so a second call in the same test
                // installs only what is missing, such as a deleted plugin.
                foreach (var plugin in PluginSourceCollection.Instance.AvailablePlugins.Where(p => !Kernel.Instance.Plugins.Any(i => i.Name == p.Name)))
                {
                    Kernel.Instance.InstallPlugin(Updater.UpdatePath + plugin.FileName, plugin.Name, null, null, null);
                }

                // The stub gives each entry its list position as provider id: Alien 0, Aliens 1,
                // Alien Nation 2.
                var data = Path.Combine(this.Media, "movies.xml");
                using (var stream = File.Create(data))
                {
                    new XmlSerializer(typeof(List<Item>)).Serialize(stream, new List<Item>
                        {
                            new Item { Title = "Alien", Year = 1979, Overview = "In space no one can hear you scream.", ImagesPaths = { new Poster { Image = "alien.jpg" } } },
                            new Item { Title = "Aliens", Year = 1986, Overview = "This time it's war.", ImagesPaths = { new Poster { Image = "aliens.jpg" } } },
                            new Item { Title = "Alien Nation", Type = mveEngine.Entity.Serie }
                        });
                }

                // The stub reads this variable on every search and fetch.
                Environment.SetEnvironmentVariable("MOVIE_DATABASE", data);
            }
        }

        /// <summary>
        /// Flattens every root's tree and returns the first media whose Name matches exactly; First
        /// throws if none does.
        /// </summary>
        protected Entity.MediaItem Find(string name)
        {
            return this.Helper.RetrieveMainNodesAsMediaItems().SelectMany(root => root.AsEnumerable()).First(media => media.Name == name);
        }

        /// <summary>
        /// Runs the action synchronously on the UI thread through Control.Invoke. The
        /// WindowsFormsSynchronizationContext makes work posted by view models come back to that
        /// thread. An exception, failed asserts included, is caught there and rethrown wrapped on
        /// the calling thread so the test fails.
        /// </summary>
        protected static void OnUiThread(Action action)
        {
            Exception error = null;
            UiThread.Value.Invoke(new Action(() =>
                {
                    SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                    try
                    {
                        action();
                    }
                    catch (Exception ex)
                    {
                        error = ex;
                    }
                }));
            if (error != null)
            {
                throw new Exception("UI thread failed", error);
            }
        }

        /// <summary>
        /// Pumps the message queue with DoEvents, so it belongs on the UI thread, until the
        /// condition holds or 30 seconds pass; the final assert fails the test on timeout.
        /// </summary>
        protected static void PumpUntil(Func<bool> condition)
        {
            var end = DateTime.Now.AddSeconds(30);
            while (!condition() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }

            Assert.True(condition());
        }
    }
}
