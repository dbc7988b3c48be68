/*
 * Drives a window that turns a chosen directory into a set of media folders. Choosing a directory
 * creates a `CreateMediaFolderHelper` for that path and fills `Items` with the entries it reports.
 * Execute then hands each item back to the same helper on a background worker. The Close and
 * Execute commands are disabled while the worker runs. Any exception from the work is shown in a
 * message box when it completes.
 */
using System.ComponentModel;
using System.Linq;
using GalaSoft.MvvmLight;
using System.Collections.ObjectModel;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using MetaVideoEditorEvolved.Helper;
using System.Windows.Forms;
using MetaVideoEditorEvolved.Messages;
using GalaSoft.MvvmLight.Messaging;
using MetaVideoEditorEvolved.Entity;

namespace MetaVideoEditorEvolved.ViewModel
{
    public class CreateMediaFolderVM : ViewModelBase
    {
        #region Fields

        private string path;
        /// <summary>
        /// Created together with `Path` when a directory is chosen, so it matches the path the
        /// items came from.
        /// </summary>
        private CreateMediaFolderHelper helper;

        private BackgroundWorker bwMoveMedia = new BackgroundWorker();

        private ObservableCollection<CreateMediaFolderItem> items = new ObservableCollection<CreateMediaFolderItem>();

        #endregion

        #region Constructor

        public CreateMediaFolderVM()
        {
            // The window cannot be closed while the worker is moving media.
            CloseCommand = new RelayCommand(()=> Messenger.Default.Send(new CloseMessage(){ WindowToClose =  WindowType.CreateMediaFolderWindow}), 
                                                ()=> bwMoveMedia != null && !bwMoveMedia.IsBusy);

            ChooseDirectoryCommand = new RelayCommand(() =>
            {
                FolderBrowserDialog dialog = new FolderBrowserDialog();
                DialogResult result = dialog.ShowDialog();
                if (result == DialogResult.OK)
                {
                    Path = dialog.SelectedPath;

                    helper = new CreateMediaFolderHelper(Path);
                    // Replaces `Items` as a whole collection, so bindings update through the
                    // `Items` property change.
                    Items = new ObservableCollection<CreateMediaFolderItem>(helper.GetMediaFolder());
                }
            });

            // Requires a path, at least one item and an idle worker. The busy check keeps
            // `RunWorkerAsync` from being called while it is already running.
            ExecuteCommand = new RelayCommand(() => bwMoveMedia.RunWorkerAsync(), 
                                                 () => !string.IsNullOrEmpty(Path) && Items != null && Items.Any() && bwMoveMedia != null && !bwMoveMedia.IsBusy);

            bwMoveMedia.DoWork += (s, e) =>
            {
                // Items are processed in list order. An exception stops the remaining items and
                // reaches `RunWorkerCompleted` through `e.Error`.
                foreach (CreateMediaFolderItem item in Items)
                {
                    helper.CreateMediaFolder(item);
                }
            };

            bwMoveMedia.RunWorkerCompleted += (s, e) =>
            {
                // Only errors are reported. A successful run shows nothing.
                if (e.Error != null)
                {
                    MessageBox.Show(e.Error.Message);
                }
            };
        }

        #endregion

        #region Properties

        public ObservableCollection<CreateMediaFolderItem> Items
        {
            get { return this.items; }
            set
            {
                this.items = value;
                this.RaisePropertyChanged("Items");
            }
        }

        public string Path
        {
            get { return this.path; }
            set
            {
                this.path = value;
                this.RaisePropertyChanged("Path");
            }
        }

        public ICommand CloseCommand { get; private set; }
        public ICommand ChooseDirectoryCommand { get; private set; }
        public ICommand ExecuteCommand { get; private set; }

        #endregion
    }
}
