/*
 * Runs a first-run setup wizard across three tab pages, from index 0 to index 2. It collects root
 * media folders, provider plugins and the metadata formats to use, then installs the matching
 * plugins in the background. On construction it forces a fresh download of the update file,
 * removes every installed plugin from the kernel and rebuilds the list of provider checkboxes. It
 * also loads the MediaBrowser folders so they can be merged into the root folder list. Finish
 * saves the root folders, gathers the chosen plugins into the shared `plugins` list and starts the
 * worker. When the worker completes, the wizard marks the first run as done and asks its window to
 * close.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using mveEngine;
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using MetaVideoEditorEvolved.Messages;
using System.Windows;
using System.Windows.Forms;

namespace MetaVideoEditorEvolved.ViewModel
{
    public class ConfigWizardVM : ViewModelBase
    {
        #region CheckPlugin

        /// <summary>
        /// Pairs one available provider plugin with the state of its checkbox in the wizard. Only
        /// entries whose `Enable` is true are installed on Finish.
        /// </summary>
        public class CheckPlugin
        {
            public IPlugin Plugin { get; set; }
            public bool Enable { get; set; }
        }
        #endregion

        #region Fields

        /// <summary>
        /// Installs the gathered plugins off the UI thread. `Cleanup` disposes it and sets it to
        /// null.
        /// </summary>
        private BackgroundWorker backgroundWorkerInstallPlugin = new BackgroundWorker();

        /// <summary>
        /// Plugins to install, filled by `FinishCommand` and read by the worker's `DoWork`. Both
        /// provider plugins and format plugins end up here.
        /// </summary>
        private List<IPlugin> plugins = new List<IPlugin>();

        /// <summary>
        /// Backing field for `TabPageIndex`. The Previous and Next commands keep it between 0 and
        /// 2.
        /// </summary>
        private int tabIndex;

        private bool useMediaBrowser;
        private bool useDvdId;
        private bool useXbmc;

        /// <summary>
        /// Starts collapsed and is made visible only once installation begins.
        /// </summary>
        private Visibility progressBarVisibility = Visibility.Collapsed;

        private ObservableCollection<string> folders = new ObservableCollection<string>();
        private string folderSelected;

        private ObservableCollection<string> mediaBrowserFolders;
        private ObservableCollection<CheckPlugin> providerPlugin;

        #endregion

        #region Constructor

        public ConfigWizardVM()
        {
            // Runs before the worker handlers are attached and before `InitializeCommand`, so
            // `ProviderPlugin` is already filled when bindings first read it.
            LoadPlugin();

            backgroundWorkerInstallPlugin.DoWork += (s, e) =>
            {                
                ProgressBarVisibility = Visibility.Visible;
                plugins.ForEach(plugin =>
                {
                    // Each plugin file is located by joining `Updater.UpdatePath` and the plugin's
                    // `FileName`.
                    Kernel.Instance.InstallPlugin(Updater.UpdatePath + plugin.FileName, plugin.Name, null, null, null);
                }); 
            };
            backgroundWorkerInstallPlugin.RunWorkerCompleted += (s, e) =>
            {
                // Clearing `IsFirstRun` here, after the installs finish, ties leaving first-run
                // mode to the end of the install step.
                Config.Instance.IsFirstRun = false;
                Messenger.Default.Send(new CloseMessage() { WindowToClose = WindowType.ConfigWizard });
            };
            MediaBrowserFolders = new ObservableCollection<string>(FileUtil.GetMBfolders());

            InitializeCommand();
        }

        /// <summary>
        /// Refreshes the plugin source data and uninstalls all current kernel plugins. It then
        /// rebuilds `ProviderPlugin` from the available plugins of type `Provider`, with every
        /// entry checked by default. Because `UseProxy` calls this again, any checkbox changes the
        /// user made are reset.
        /// </summary>
        private void LoadPlugin()
        {
            Updater.ForceDownloadUpdateFile();

            // Deleting works from a copy, so the loop never enumerates the same collection that
            // `DeletePlugin` may change.
            var pluginListCopy = new List<IPlugin>(Kernel.Instance.Plugins);
            foreach (var p in pluginListCopy) Kernel.Instance.DeletePlugin(p);

            ProviderPlugin = new ObservableCollection<CheckPlugin>(PluginSourceCollection.Instance.AvailablePlugins.Where(plugin => plugin.Type == PluginType.Provider).Select(plugin => new CheckPlugin() { Plugin = plugin, Enable = true }));
        }

        private void InitializeCommand()
        {
            //Previous command
            PreviousCommand = new RelayCommand(() =>
            {
                // `CanExecute` blocks this at index 0, so the index cannot go below the first
                // page.
                TabPageIndex -= 1;
            }, () => TabPageIndex != 0);

            //Next command
            NextCommand = new RelayCommand(() =>
            {
                // `CanExecute` blocks this at index 2, the last page.
                TabPageIndex += 1;
            }, () => TabPageIndex != 2);

            //Finish command
            FinishCommand = new RelayCommand(() =>
            {
                // Stores a snapshot of the current folder list in the config. Later edits to
                // `Folders` do not reach the config.
                Config.Instance.RootFolders = Folders.ToList();

                //Add selected plugin
                plugins.AddRange(providerPlugin.Where(plugin => plugin.Enable).Select(plugin => plugin.Plugin));

                // Matches format plugins by exact display name. The MediaBrowser and DVD-ID
                // choices share the two Folder.jpg plugins. For example, if both are checked,
                // "Folder.jpg Reader" is added by the MediaBrowser branch and then skipped by the
                // DVD-ID branch's `Contains` test.
                foreach (var plugin in PluginSourceCollection.Instance.AvailablePlugins)
                {
                    if (UseMediaBrowser)
                    {
                        if (plugin.Name == "MediaBrowser Reader" || plugin.Name == "Folder.jpg Reader" ||
                            plugin.Name == "MediaBrowser Saver" || plugin.Name == "Folder.jpg Saver")
                        {
                            plugins.Add(plugin);
                        }
                    }

                    if (UseDvdId)
                    {
                        if ((plugin.Name == "DvD-ID" || plugin.Name == "Folder.jpg Reader" || plugin.Name == "Folder.jpg Saver") && !plugins.Contains(plugin))
                        {
                            plugins.Add(plugin);
                        }
                    }

                    if (UseXbmc)
                    {
                        if (plugin.Name == "XBMC Reader" || plugin.Name == "XBMC Saver")
                        {
                            plugins.Add(plugin);
                        }
                    }
                }
                
                // Installation and window closing continue in the worker handlers attached in the
                // constructor.
                backgroundWorkerInstallPlugin.RunWorkerAsync();
            });

            //Add folder command
            AddFolderCommand = new RelayCommand(() =>
            {
                FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();
                // The duplicate test is exact string equality, so two paths that differ only in
                // letter case both get added. A cancelled dialog adds nothing.
                if (folderBrowserDialog.ShowDialog() == DialogResult.OK && !Folders.Contains(folderBrowserDialog.SelectedPath))
                {
                    Folders.Add(folderBrowserDialog.SelectedPath);
                }
            });

            // Enabled only while a folder is selected. Removing a string that is not in the list
            // leaves it unchanged.
            RemoveFolderCommand = new RelayCommand(() =>
            {
                Folders.Remove(FolderSelected);                
            }, () =>!string.IsNullOrEmpty(FolderSelected));

            // Merges the MediaBrowser folders into `Folders`, keeping the existing order and
            // skipping any that are already present.
            MediaBrowserFolderCommand = new RelayCommand(() =>
            {
                foreach (string folder in MediaBrowserFolders)
                {
                    if (!Folders.Contains(folder))
                    {
                        Folders.Add(folder);
                    }
                }
            });
        }
        #endregion

        #region Properties

        public ICommand PreviousCommand { get; private set; }
        public ICommand NextCommand { get; private set; }
        public ICommand FinishCommand { get; private set; }

        public ICommand AddFolderCommand { get; private set; }
        public ICommand RemoveFolderCommand { get; private set; }

        public ICommand MediaBrowserFolderCommand { get; private set; }

        /// <summary>
        /// Writes straight to the shared config, then reruns `LoadPlugin` so the plugin list is
        /// fetched again with the new proxy setting.
        /// </summary>
        public bool UseProxy
        {
            get { return Config.Instance.useProxy; }
            set
            {
                Config.Instance.useProxy = value;
                LoadPlugin();
                RaisePropertyChanged("UseProxy");
            }
        }

        public int TabPageIndex 
        {
            get { return this.tabIndex; }
            set
            {
                this.tabIndex = value;
                this.RaisePropertyChanged("TabPageIndex");
            }
        }

        public bool UseMediaBrowser
        {
            get { return this.useMediaBrowser; }
            set
            {
                this.useMediaBrowser = value;
                this.RaisePropertyChanged("UseMediaBrowser");
            }
        }

        public bool UseDvdId
        {
            get { return this.useDvdId; }
            set
            {
                this.useDvdId = value;
                this.RaisePropertyChanged("UseDvdId");
            }
        }

        public bool UseXbmc
        {
            get { return this.useXbmc; }
            set
            {
                this.useXbmc = value;
                this.RaisePropertyChanged("UseXbmc");
            }
        }

        public Visibility ProgressBarVisibility
        {
            get {return this.progressBarVisibility;}
            set
            {
                this.progressBarVisibility = value;
                this.RaisePropertyChanged("ProgressBarVisibility");
            }
        }

        public ObservableCollection<string> Folders
        {
            get { return this.folders; }
            set
            {
                this.folders = value;
                this.RaisePropertyChanged("Folders");
            }
        }

        public ObservableCollection<string> MediaBrowserFolders
        {
            get { return this.mediaBrowserFolders; }
            set
            {
                this.mediaBrowserFolders = value;
                this.RaisePropertyChanged("MediaBrowserFolders");
            }
        }

        public string FolderSelected
        {
            get { return this.folderSelected; }
            set
            {
                this.folderSelected = value;
                this.RaisePropertyChanged("FolderSelected");
            }
        }

        public ObservableCollection<CheckPlugin> ProviderPlugin
        {
            get { return this.providerPlugin; }
            set
            {
                this.providerPlugin = value;
                this.RaisePropertyChanged("ProviderPlugin");
            }
        }
        #endregion

        #region Cleanup
        /// <summary>
        /// Setting the worker to null after disposing it makes a second `Cleanup` call skip the
        /// dispose.
        /// </summary>
        public override void Cleanup()
        {
            if (backgroundWorkerInstallPlugin != null)
            {
                backgroundWorkerInstallPlugin.Dispose();
                backgroundWorkerInstallPlugin = null;
            }

            base.Cleanup();
        }
        #endregion
    }
}
