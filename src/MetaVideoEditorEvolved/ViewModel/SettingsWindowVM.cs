/*
 * Lets the user edit the program's settings and plugin set in a window. The constructor copies the
 * current values from Config.Instance and Kernel.Instance into bindable properties, and the user
 * edits those copies. ConfirmCommand writes the settings back, deletes plugins queued for removal,
 * saves every plugin and installs queued plugins on a background worker; CancelCommand only closes
 * the window. Moving plugins up or down in the local, provider and saver lists rewrites their
 * Options.Order right away. CanRebuild records that root folders or installed plugins changed, and
 * closing goes through a CloseMessage sent on Messenger.Default.
 */
namespace MetaVideoEditorEvolved.ViewModel {
    using GalaSoft.MvvmLight;
    using GalaSoft.MvvmLight.Command;
    using MetaVideoEditorEvolved.Messages;
    using mveEngine;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Forms;
    using System.Windows.Input;
    using GalaSoft.MvvmLight.Messaging;

    /// <summary>
    /// Each command getter builds a new RelayCommand on every read, so no command keeps state of
    /// its own; all shared state lives in the fields below.
    /// </summary>
    public class SettingsWindowVM : ViewModelBase {
        /// <summary>
        /// Editable copy of the root folder list, written back to Config.Instance.RootFolders only
        /// by ConfirmCommand.
        /// </summary>
        ObservableCollection<string> folders;
        ObservableCollection<string> mediaBrowserFolders;
        ObservableCollection<IPlugin> availablePlugin;
        ObservableCollection<IPlugin> installedPlugin;
        ObservableCollection<IPlugin> localPlugin;
        ObservableCollection<IPlugin> providerPlugin;
        ObservableCollection<IPlugin> saverPlugin;
        /// <summary>
        /// Installed plugins queued for deletion on confirm; stays null until RemovePluginCommand
        /// first runs, so every reader checks for null.
        /// </summary>
        List<IPlugin> removePlugin;
        /// <summary>
        /// Plugins queued for installation; created lazily by AddPluginCommand and read by the
        /// background worker's DoWork handler.
        /// </summary>
        List<IPlugin> addPlugin;

        /// <summary>
        /// Holds whichever of the available or installed selections was set last, because both of
        /// those setters write here.
        /// </summary>
        IPlugin pluginSelected;
        IPlugin installedPluginSelected;
        IPlugin availablePluginSelected;
        IPlugin localPluginSelected;
        IPlugin providerPluginSelected;
        IPlugin saverPluginSelected;
        string folderSelected;
        string filmExtension;
        string backgroundDisplaySelected;
        string patternMovies;

        string patternSeries;
        string patternSeason;
        string patternEpisodes;
        string vlcPath;

        bool isActivateDebug;
        bool isOnlyAddMissingData;
        bool isSaveWindowGeometry;
        bool canUseColorsInTheThree;
        bool enableMoviesRenaming;
        bool enableSeriesRenaming;
        bool enableSeasonsRenaming;
        bool enableEpisodeRenaming;
        bool removeAccentsFromCharacters;
        bool useProxy;
        int minimumSizeSelected;
        int numberBackdropChoiceSelected;
        /// <summary>
        /// These three indexes are bound from the view and give the selected plugin's position to
        /// the Up and Down commands of their list.
        /// </summary>
        int localPluginSelectedIndex;
        int providerPluginSelectedIndex;
        int saverPluginSelectedIndex;
        /// <summary>
        /// Starts collapsed and becomes visible only when the install worker begins.
        /// </summary>
        Visibility progressBarVisibility = Visibility.Collapsed;
        /// <summary>
        /// Runs plugin installation off the calling thread; its handlers are attached in the
        /// constructor before any confirm can start it.
        /// </summary>
        BackgroundWorker backgroundWorkerInstallPlugin = new BackgroundWorker();

        public SettingsWindowVM() {
            // DoWork runs on a worker thread, so the ProgressBarVisibility change below raises
            // PropertyChanged from that thread.
            this.backgroundWorkerInstallPlugin.DoWork += (s, e) => {
                ProgressBarVisibility = Visibility.Visible;
                // Each queued plugin is installed from Updater.UpdatePath joined to its FileName,
                // under its Name, with the last three arguments passed as null. ConfirmCommand
                // starts the worker only when addPlugin is non-empty.
                this.addPlugin.ForEach(plugin => Kernel.Instance.InstallPlugin(Updater.UpdatePath + plugin.FileName,
                                                                               plugin.Name,
                                                                               null,
                                                                               null,
                                                                               null));
            };
            // An exception thrown in DoWork arrives here as e.Error; its message is shown, and the
            // window is closed whether or not an install failed.
            this.backgroundWorkerInstallPlugin.RunWorkerCompleted += (s, e) => {
                if (e.Error != null) {
                    System.Windows.Forms.MessageBox.Show(e.Error.Message);
                }
                Messenger.Default.Send(new CloseMessage() { WindowToClose = WindowType.SettingsWindow });
            };
            // A new collection is built here, so adding or removing folders does not change Config
            // until ConfirmCommand assigns the list back.
            this.Folders = new ObservableCollection<string>(Config.Instance.RootFolders);
            // The list of detected MediaBrowser folders is used only as a source for
            // MediaBrowserFolderCommand.
            this.MediaBrowserFolders = new ObservableCollection<string>(FileUtil.GetMBfolders());
            this.IsActivateDebug = Config.Instance.EnableTraceLogging;
            this.IsOnlyAddMissingData = Config.Instance.AddMissingData;
            this.FilmExtension = Config.Instance.FilmExtension;
            this.MinimumSizeSelected = Config.Instance.MinBackdropWidth;
            this.NumberBackdropChoiceSelected = Config.Instance.MaxBdSaved;
            this.BackgroundDisplaySelected = Config.Instance.Background;
            // IsSaveWindowGeometry is loaded from Config.FullscreenMode, and ConfirmCommand writes
            // it back to the same key.
            this.IsSaveWindowGeometry = Config.Instance.FullscreenMode;
            this.CanUseColorsInTheThree = Config.Instance.UseTreeColor;
            this.EnableEpisodeRenaming = Config.Instance.RenameEpisodes;
            this.EnableMoviesRenaming = Config.Instance.RenameMovies;
            this.EnableSeasonsRenaming = Config.Instance.RenameSeasons;
            this.EnableSeriesRenaming = Config.Instance.RenameSeries;
            this.RemoveAccentsFromCharacters = Config.Instance.RemoveAccents;
            this.PatternEpisodes = Config.Instance.EpisodePattern;
            this.PatternMovies = Config.Instance.MoviePattern;
            this.PatternSeason = Config.Instance.SeasonPattern;
            this.PatternSeries = Config.Instance.SeriesPattern;
            this.VlcPath = Config.Instance.VlcPath;
            this.UseProxy = Config.Instance.useProxy;
            // The available list comes from the plugin source catalogue, and the installed list
            // holds every plugin the kernel has loaded.
            this.AvailablePlugin = new ObservableCollection<IPlugin>(PluginSourceCollection.Instance.AvailablePlugins);
            this.InstalledPlugin = new ObservableCollection<IPlugin>(Kernel.Instance.Plugins);
            // Each typed list keeps only plugins of one PluginType and is sorted by Options.Order,
            // so the stored order sets the starting position that the Up and Down commands then
            // change.
            this.LocalPlugin = new ObservableCollection<IPlugin>(Kernel.Instance.Plugins.Where(plugin => plugin.Type == PluginType.Local).OrderBy(plugin => plugin.Options.Order));
            this.ProviderPlugin = new ObservableCollection<IPlugin>(Kernel.Instance.Plugins.Where(plugin => plugin.Type == PluginType.Provider).OrderBy(plugin => plugin.Options.Order));
            this.SaverPlugin = new ObservableCollection<IPlugin>(Kernel.Instance.Plugins.Where(plugin => plugin.Type == PluginType.Saver).OrderBy(plugin => plugin.Options.Order));

        }

        public ObservableCollection<string> Folders {
            get { return this.folders; }
            set {
                this.folders = value;
                this.RaisePropertyChanged("Folders");
            }
        }
        public ObservableCollection<string> MediaBrowserFolders {
            get { return this.mediaBrowserFolders; }
            set {
                this.mediaBrowserFolders = value;
                this.RaisePropertyChanged("MediaBrowserFolders");
            }
        }
        public string FolderSelected {
            get { return this.folderSelected; }
            set {
                this.folderSelected = value;
                this.RaisePropertyChanged("FolderSelected");
            }
        }
        /// <summary>
        /// The dialog filter lets the user pick only a file named vlc.exe; on cancel VlcPath keeps
        /// its earlier value.
        /// </summary>
        public ICommand SetVlcPathCommand {
            get {
                return new RelayCommand(() => {
                    OpenFileDialog openFileDialog = new OpenFileDialog();
                    openFileDialog.Filter = "vlc application|vlc.exe";
                    if (openFileDialog.ShowDialog() == DialogResult.OK) {
                        this.VlcPath = openFileDialog.FileName;
                    }
                });
            }
        }
        /// <summary>
        /// A chosen path already in Folders is skipped, and CanRebuild is set only when a new path
        /// is actually added.
        /// </summary>
        public ICommand AddFolderCommand {
            get {
                return new RelayCommand(() => {
                    FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();
                    DialogResult dialogResult = folderBrowserDialog.ShowDialog();

                    if (dialogResult == DialogResult.OK) {
                        if (!Folders.Contains(folderBrowserDialog.SelectedPath)) {
                            Folders.Add(folderBrowserDialog.SelectedPath);
                            CanRebuild = true;
                        }
                    }
                });
            }
        }
        /// <summary>
        /// Can execute only while a folder is selected; CanRebuild is set after the removal whether
        /// or not Remove found the item.
        /// </summary>
        public ICommand RemoveFolderCommand {
            get {
                return new RelayCommand(() => {
                    Folders.Remove(this.FolderSelected);
                    CanRebuild = true;
                }, () => !string.IsNullOrEmpty(this.FolderSelected));
            }
        }
        /// <summary>
        /// Merges every detected folder not already present. Example: MediaBrowserFolders {A, B}
        /// and Folders {A} gives Folders {A, B} and CanRebuild true; if all are present, nothing
        /// changes and CanRebuild is left as it was.
        /// </summary>
        public ICommand MediaBrowserFolderCommand {
            get {
                return new RelayCommand(() => {
                    foreach (string folder in MediaBrowserFolders) {
                        if (!Folders.Contains(folder)) {
                            Folders.Add(folder);
                            CanRebuild = true;
                        }
                    }
                });
            }
        }
        public bool UseProxy {
            get {
                return this.useProxy;
            }
            set {
                this.useProxy = value;
                this.RaisePropertyChanged("UseProxy");
            }
        }
        public string VlcPath {
            get {
                return this.vlcPath;
            }
            set {
                this.vlcPath = value;
                this.RaisePropertyChanged("VlcPath");
            }
        }
        public bool IsActivateDebug {
            get {
                return this.isActivateDebug;
            }
            set {
                this.isActivateDebug = value;
                this.RaisePropertyChanged("IsActivateDebug");
            }
        }
        public bool IsOnlyAddMissingData {
            get {
                return this.isOnlyAddMissingData;
            }
            set {
                this.isOnlyAddMissingData = value;
                this.RaisePropertyChanged("IsOnlyAddMissingData");
            }
        }

        public string FilmExtension {
            get {
                return this.filmExtension;
            }
            set {
                this.filmExtension = value;
                this.RaisePropertyChanged("FilmExtension");
            }
        }
        /// <summary>
        /// Fixed choices for the minimum backdrop width; the selection is saved to
        /// Config.MinBackdropWidth.
        /// </summary>
        public List<int> MinimumSizes {
            get {
                return new List<int>() { 0, 200, 400, 600, 800, 1000, 1200, 1600, 2000 };
            }
        }
        public int MinimumSizeSelected {
            get {
                return this.minimumSizeSelected;
            }
            set {
                this.minimumSizeSelected = value;
                this.RaisePropertyChanged("MinimumSizeSelected");
            }
        }
        /// <summary>
        /// Fixed choices for how many backdrops to keep: 0 to 10, then 1000; the selection is saved
        /// to Config.MaxBdSaved.
        /// </summary>
        public List<int> NumberBackdropChoices {
            get {
                return new List<int>() { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 1000 };
            }
        }
        public int NumberBackdropChoiceSelected {
            get {
                return this.numberBackdropChoiceSelected;
            }
            set {
                this.numberBackdropChoiceSelected = value;
                this.RaisePropertyChanged("NumberBackdropChoiceSelected");
            }
        }
        /// <summary>
        /// The two background choices are stored as written into Config.Background.
        /// </summary>
        public List<string> BackgroundDisplay {
            get {
                return new List<string>() { "wmc", "grey" };
            }
        }
        public string BackgroundDisplaySelected {
            get {
                return this.backgroundDisplaySelected;
            }
            set {
                this.backgroundDisplaySelected = value;
                this.RaisePropertyChanged("BackgroundDisplaySelected");
            }
        }
        public bool IsSaveWindowGeometry {
            get {
                return this.isSaveWindowGeometry;
            }
            set {
                this.isSaveWindowGeometry = value;
                this.RaisePropertyChanged("IsSaveWindowGeometry");
            }
        }
        /// <summary>
        /// Loaded from and saved to Config.UseTreeColor.
        /// </summary>
        public bool CanUseColorsInTheThree {
            get {
                return this.canUseColorsInTheThree;
            }
            set {
                this.canUseColorsInTheThree = value;
                this.RaisePropertyChanged("CanUseColorsInTheThree");
            }
        }
        public bool EnableMoviesRenaming {
            get {
                return this.enableMoviesRenaming;
            }
            set {
                this.enableMoviesRenaming = value;
                this.RaisePropertyChanged("EnableMoviesRenaming");
            }
        }
        public bool EnableSeriesRenaming {
            get {
                return this.enableSeriesRenaming;
            }
            set {
                this.enableSeriesRenaming = value;
                this.RaisePropertyChanged("EnableSeriesRenaming");
            }
        }
        public bool EnableSeasonsRenaming {
            get {
                return this.enableSeasonsRenaming;
            }
            set {
                this.enableSeasonsRenaming = value;
                this.RaisePropertyChanged("EnableSeasonsRenaming");
            }
        }
        public bool EnableEpisodeRenaming {
            get {
                return this.enableEpisodeRenaming;
            }
            set {
                this.enableEpisodeRenaming = value;
                this.RaisePropertyChanged("EnableEpisodeRenaming");
            }
        }
        public bool RemoveAccentsFromCharacters {
            get {
                return this.removeAccentsFromCharacters;
            }
            set {
                this.removeAccentsFromCharacters = value;
                this.RaisePropertyChanged("RemoveAccentsFromCharacters");
            }
        }

        public string PatternMovies {
            get {
                return this.patternMovies;
            }
            set {
                this.patternMovies = value;
                this.RaisePropertyChanged("PatternMovies");
            }
        }
        public string PatternSeries {
            get {
                return this.patternSeries;
            }
            set {
                this.patternSeries = value;
                this.RaisePropertyChanged("PatternSeries");
            }
        }
        public string PatternSeason {
            get {
                return this.patternSeason;
            }
            set {
                this.patternSeason = value;
                this.RaisePropertyChanged("PatternSeason");
            }
        }
        public string PatternEpisodes {
            get {
                return this.patternEpisodes;
            }
            set {
                this.patternEpisodes = value;
                this.RaisePropertyChanged("PatternEpisodes");
            }
        }

        public ObservableCollection<IPlugin> AvailablePlugin {
            get { return this.availablePlugin; }
            set {
                this.availablePlugin = value;
                this.RaisePropertyChanged("AvailablePlugin");
            }
        }
        public ObservableCollection<IPlugin> InstalledPlugin {
            get { return this.installedPlugin; }
            set {
                this.installedPlugin = value;
                this.RaisePropertyChanged("InstalledPlugin");
            }
        }
        public IPlugin PluginSelected {
            get { return this.pluginSelected; }
            set {
                this.pluginSelected = value;
                this.RaisePropertyChanged("PluginSelected");
            }
        }

        /// <summary>
        /// Setting this also sets PluginSelected, so views bound to PluginSelected follow the last
        /// choice made in either list.
        /// </summary>
        public IPlugin AvailablePluginSelected {
            get { return this.availablePluginSelected; }
            set {
                this.availablePluginSelected = value;
                this.PluginSelected = value;
                this.RaisePropertyChanged("AvailablePluginSelected");
            }
        }
        /// <summary>
        /// Like AvailablePluginSelected, this setter also updates PluginSelected.
        /// </summary>
        public IPlugin InstalledPluginSelected {
            get { return this.installedPluginSelected; }
            set {
                this.installedPluginSelected = value;
                this.PluginSelected = value;
                this.RaisePropertyChanged("InstalledPluginSelected");
            }
        }

        /// <summary>
        /// Can execute only when an available plugin is selected and no installed plugin has the
        /// same Name, which keeps duplicates out of addPlugin. The plugin appears in
        /// InstalledPlugin at once, but the real install waits for ConfirmCommand.
        /// </summary>
        public ICommand AddPluginCommand {
            get {
                return new RelayCommand(() => {
                    if (this.addPlugin == null) {
                        this.addPlugin = new List<IPlugin>();
                    }
                    this.addPlugin.Add(AvailablePluginSelected);
                    InstalledPlugin.Add(this.AvailablePluginSelected);
                }, () => (AvailablePluginSelected != null &&
                !InstalledPlugin.Where(s => s.Name == AvailablePluginSelected.Name).Any())
                );

            }
        }
        /// <summary>
        /// A plugin that was queued for install in this session is only taken out of addPlugin; any
        /// other plugin is queued for deletion. Example: add X and then remove X, and confirm
        /// neither installs nor deletes X.
        /// </summary>
        public ICommand RemovePluginCommand {
            get {
                return new RelayCommand(() => {
                    if (this.removePlugin == null) {
                        this.removePlugin = new List<IPlugin>();
                    }
                    if (this.addPlugin == null || !this.addPlugin.Remove(InstalledPluginSelected)) {
                        this.removePlugin.Add(InstalledPluginSelected);
                    }
                    InstalledPlugin.Remove(this.InstalledPluginSelected);
                }, () => (InstalledPluginSelected != null)
                );
            }
        }
        /// <summary>
        /// The index is read before Remove so the new position is worked out from the original
        /// slot. Example: selected at 2 is removed, inserted at 1, reselected at 1, and then all
        /// orders are renumbered. The can-execute check blocks index 0, so Insert never gets -1.
        /// </summary>
        public ICommand UpLocalCommand {
            get {
                return new RelayCommand(() => {
                    IPlugin selectedPlugin = this.LocalPluginSelected;
                    int selectedIndex = this.localPluginSelectedIndex;
                    LocalPlugin.Remove(this.LocalPluginSelected);
                    LocalPlugin.Insert(--selectedIndex, selectedPlugin);
                    this.LocalPluginSelected = LocalPlugin.ElementAt(selectedIndex);
                    SetOrders(LocalPlugin);
                }, () => (this.LocalPluginSelected != null && this.LocalPluginSelectedIndex != 0));
            }
        }
        /// <summary>
        /// Example with four items, selected at 2: after Remove three remain, and Insert at 3
        /// places the plugin last. The can-execute check blocks the last index, so the insert
        /// position never goes past Count.
        /// </summary>
        public ICommand DownLocalCommand {
            get {
                return new RelayCommand(() => {
                    IPlugin selectedPlugin = this.LocalPluginSelected;
                    int selectedIndex = this.localPluginSelectedIndex;
                    LocalPlugin.Remove(this.LocalPluginSelected);
                    LocalPlugin.Insert(++selectedIndex, selectedPlugin);
                    this.LocalPluginSelected = LocalPlugin.ElementAt(selectedIndex);
                    SetOrders(LocalPlugin);
                }, () => (this.LocalPluginSelected != null && this.LocalPluginSelectedIndex != LocalPlugin.Count - 1));
            }
        }
        /// <summary>
        /// Configure runs right away, not when ConfirmCommand runs, and only for a selected plugin
        /// that reports IsConfigurable.
        /// </summary>
        public ICommand OptionLocalCommand {
            get {
                return new RelayCommand(() => {
                    LocalPluginSelected.Configure();
                }, () => (this.LocalPluginSelected != null && this.LocalPluginSelected.IsConfigurable)
                );
            }
        }
        public ObservableCollection<IPlugin> LocalPlugin {
            get { return this.localPlugin; }
            set {
                this.localPlugin = value;
                this.RaisePropertyChanged("LocalPlugin");
            }
        }
        /// <summary>
        /// LocalOptionImage is raised too because it is derived from this selection.
        /// </summary>
        public IPlugin LocalPluginSelected {
            get { return this.localPluginSelected; }
            set {
                this.localPluginSelected = value;
                this.RaisePropertyChanged("LocalOptionImage");
                this.RaisePropertyChanged("LocalPluginSelected");
            }
        }
        public int LocalPluginSelectedIndex {
            get {
                return localPluginSelectedIndex;
            }
            set {
                localPluginSelectedIndex = value;
                this.RaisePropertyChanged("LocalPluginSelectedIndex");
            }
        }
        /// <summary>
        /// Picks the enabled or disabled options icon from the selected plugin's IsConfigurable,
        /// and uses the disabled one when nothing is selected.
        /// </summary>
        public string LocalOptionImage {
            get {
                if (LocalPluginSelected != null && this.LocalPluginSelected.IsConfigurable) {
                    return "Images/Config.png";
                } else {
                    return "Images/ConfigDisabled.png";
                }
            }
        }

        /// <summary>
        /// Same move as UpLocalCommand, applied to the provider list and its selection index.
        /// </summary>
        public ICommand UpProviderCommand {
            get {
                return new RelayCommand(() => {
                    IPlugin selectedPlugin = this.ProviderPluginSelected;
                    int selectedIndex = this.providerPluginSelectedIndex;
                    ProviderPlugin.Remove(this.ProviderPluginSelected);
                    ProviderPlugin.Insert(--selectedIndex, selectedPlugin);
                    this.ProviderPluginSelected = ProviderPlugin.ElementAt(selectedIndex);
                    SetOrders(ProviderPlugin);
                }, () => (this.ProviderPluginSelected != null && this.ProviderPluginSelectedIndex != 0));
            }
        }
        /// <summary>
        /// Same move as DownLocalCommand for providers; the last position is blocked.
        /// </summary>
        public ICommand DownProviderCommand {
            get {
                return new RelayCommand(() => {
                    IPlugin selectedPlugin = this.ProviderPluginSelected;
                    int selectedIndex = this.providerPluginSelectedIndex;
                    ProviderPlugin.Remove(this.ProviderPluginSelected);
                    ProviderPlugin.Insert(++selectedIndex, selectedPlugin);
                    this.ProviderPluginSelected = ProviderPlugin.ElementAt(selectedIndex);
                    SetOrders(ProviderPlugin);
                }, () => (this.ProviderPluginSelected != null && this.ProviderPluginSelectedIndex != ProviderPlugin.Count - 1));
            }
        }
        /// <summary>
        /// Opens the selected provider's own configuration right away, if it is configurable.
        /// </summary>
        public ICommand OptionProviderCommand {
            get {
                return new RelayCommand(() => {
                    ProviderPluginSelected.Configure();
                }, () => (this.ProviderPluginSelected != null && this.ProviderPluginSelected.IsConfigurable)
                );
            }
        }
        public ObservableCollection<IPlugin> ProviderPlugin {
            get { return this.providerPlugin; }
            set {
                this.providerPlugin = value;
                this.RaisePropertyChanged("ProviderPlugin");
            }
        }
        /// <summary>
        /// ProviderOptionImage depends on this selection, so it is raised as well.
        /// </summary>
        public IPlugin ProviderPluginSelected {
            get { return this.providerPluginSelected; }
            set {
                this.providerPluginSelected = value;
                this.RaisePropertyChanged("ProviderOptionImage");
                this.RaisePropertyChanged("ProviderPluginSelected");
            }
        }
        public int ProviderPluginSelectedIndex {
            get {
                return providerPluginSelectedIndex;
            }
            set {
                providerPluginSelectedIndex = value;
                this.RaisePropertyChanged("ProviderPluginSelectedIndex");
            }
        }
        /// <summary>
        /// Chosen the same way as LocalOptionImage, from the selected provider.
        /// </summary>
        public string ProviderOptionImage {
            get {
                if (ProviderPluginSelected != null && this.ProviderPluginSelected.IsConfigurable) {
                    return "Images/Config.png";
                } else {
                    return "Images/ConfigDisabled.png";
                }
            }
        }
        /// <summary>
        /// Same move as UpLocalCommand, applied to the saver list.
        /// </summary>
        public ICommand UpSaverCommand {
            get {
                return new RelayCommand(() => {
                    IPlugin selectedPlugin = this.SaverPluginSelected;
                    int selectedIndex = this.saverPluginSelectedIndex;
                    SaverPlugin.Remove(this.SaverPluginSelected);
                    SaverPlugin.Insert(--selectedIndex, selectedPlugin);
                    this.SaverPluginSelected = SaverPlugin.ElementAt(selectedIndex);
                    SetOrders(SaverPlugin);
                }, () => (this.SaverPluginSelected != null && this.SaverPluginSelectedIndex != 0));
            }
        }
        /// <summary>
        /// Same move as DownLocalCommand, applied to the saver list.
        /// </summary>
        public ICommand DownSaverCommand {
            get {
                return new RelayCommand(() => {
                    IPlugin selectedPlugin = this.SaverPluginSelected;
                    int selectedIndex = this.saverPluginSelectedIndex;
                    SaverPlugin.Remove(this.SaverPluginSelected);
                    SaverPlugin.Insert(++selectedIndex, selectedPlugin);
                    this.SaverPluginSelected = SaverPlugin.ElementAt(selectedIndex);
                    SetOrders(SaverPlugin);
                }, () => (this.SaverPluginSelected != null && this.SaverPluginSelectedIndex != SaverPlugin.Count - 1));
            }
        }
        /// <summary>
        /// Opens the selected saver's configuration right away when it is configurable.
        /// </summary>
        public ICommand OptionSaverCommand {
            get {
                return new RelayCommand(() => {
                    SaverPluginSelected.Configure();
                }, () => (this.SaverPluginSelected != null && this.SaverPluginSelected.IsConfigurable)
                );
            }
        }
        public ObservableCollection<IPlugin> SaverPlugin {
            get { return this.saverPlugin; }
            set {
                this.saverPlugin = value;
                this.RaisePropertyChanged("SaverPlugin");
            }
        }
        /// <summary>
        /// SaverOptionImage is raised as well because it depends on this selection.
        /// </summary>
        public IPlugin SaverPluginSelected {
            get { return this.saverPluginSelected; }
            set {
                this.saverPluginSelected = value;
                this.RaisePropertyChanged("SaverOptionImage");
                this.RaisePropertyChanged("SaverPluginSelected");
            }
        }
        public int SaverPluginSelectedIndex {
            get {
                return saverPluginSelectedIndex;
            }
            set {
                saverPluginSelectedIndex = value;
                this.RaisePropertyChanged("SaverPluginSelectedIndex");
            }
        }
        /// <summary>
        /// Chosen the same way as LocalOptionImage, from the selected saver.
        /// </summary>
        public string SaverOptionImage {
            get {
                if (SaverPluginSelected != null && this.SaverPluginSelected.IsConfigurable) {
                    return "Images/Config.png";
                } else {
                    return "Images/ConfigDisabled.png";
                }
            }
        }

        /// <summary>
        /// Sets each plugin's Options.Order to its list position, for example [A, B, C] gives 0, 1,
        /// 2. The values live on the plugin objects and are saved when ConfirmCommand calls Save on
        /// every kernel plugin.
        /// </summary>
        static void SetOrders(IList<IPlugin> plugins) {
            for (int index = 0; index < plugins.Count; index++) {
                plugins[index].Options.Order = index;
            }
        }

        /// <summary>
        /// Set to true by folder changes, plugin deletions and queued installs; nothing in this
        /// class sets it back to false.
        /// </summary>
        public bool CanRebuild { get; private set; }

        /// <summary>
        /// The window title comes from the kernel's string lookup under the SettingsMW key.
        /// </summary>
        public string NameWindow {
            get {
                return Kernel.Instance.GetString("SettingsMW");
            }
        }
        /// <summary>
        /// Steps run in this order: copy every setting into Config, delete queued plugins, save all
        /// kernel plugins (which keeps the new orders), and then either start the installer or
        /// close at once. With installs queued, the worker's completion handler closes the window,
        /// so the window stays open until installation finishes.
        /// </summary>
        public ICommand ConfirmCommand {
            get {
                return new RelayCommand(() => {
                    Config.Instance.RootFolders = this.Folders.ToList();
                    Config.Instance.EnableTraceLogging = this.IsActivateDebug;
                    Config.Instance.AddMissingData = this.IsOnlyAddMissingData;
                    Config.Instance.FilmExtension = this.FilmExtension;
                    Config.Instance.MinBackdropWidth = this.MinimumSizeSelected;
                    Config.Instance.MaxBdSaved = this.NumberBackdropChoiceSelected;
                    Config.Instance.Background = this.BackgroundDisplaySelected;
                    Config.Instance.FullscreenMode = this.IsSaveWindowGeometry;
                    Config.Instance.UseTreeColor = this.CanUseColorsInTheThree;
                    Config.Instance.RenameEpisodes = this.EnableEpisodeRenaming;
                    Config.Instance.RenameMovies = this.EnableMoviesRenaming;
                    Config.Instance.RenameSeasons = this.EnableSeasonsRenaming;
                    Config.Instance.RenameSeries = this.EnableSeriesRenaming;
                    Config.Instance.RemoveAccents = this.RemoveAccentsFromCharacters;
                    Config.Instance.EpisodePattern = this.PatternEpisodes;
                    Config.Instance.MoviePattern = this.PatternMovies;
                    Config.Instance.SeasonPattern = this.PatternSeason;
                    Config.Instance.SeriesPattern = this.PatternSeries;
                    Config.Instance.useProxy = this.UseProxy;
                    Config.Instance.VlcPath = this.VlcPath;
                    // CanRebuild is set here only when at least one plugin was actually queued for
                    // deletion.
                    if (this.removePlugin != null && this.removePlugin.Any()) {
                        this.removePlugin.ForEach(plugin => Kernel.Instance.DeletePlugin(plugin));
                        this.CanRebuild = true;
                    }
                    Kernel.Instance.Plugins.ForEach(plugin => plugin.Save());
                    if (this.addPlugin != null && this.addPlugin.Any()) {
                        this.CanRebuild = true;
                        this.backgroundWorkerInstallPlugin.RunWorkerAsync();
                    } else {
                        Messenger.Default.Send(new CloseMessage() { WindowToClose = WindowType.SettingsWindow });
                    }
                });

            }
        }
        /// <summary>
        /// Closes without writing anything to Config and without applying queued plugin changes;
        /// orders changed by the Up and Down commands were already set on the plugins' Options.
        /// </summary>
        public ICommand CancelCommand {
            get {
                return new RelayCommand(() => {
                    Messenger.Default.Send(new CloseMessage() { WindowToClose = WindowType.SettingsWindow });
                });

            }
        }
        /// <summary>
        /// Set to Visible by the install worker; nothing in this class collapses it again, because
        /// the window is closed when the worker completes.
        /// </summary>
        public Visibility ProgressBarVisibility {
            get {
                return this.progressBarVisibility;
            }
            set {
                this.progressBarVisibility = value;
                this.RaisePropertyChanged("ProgressBarVisibility");
            }
        }
    }
}
