/*
 * Runs either an automatic metadata search or a save over a batch of media items on a
 * BackgroundWorker, and reports each item's status to the window. The constructor keeps only
 * VideoMediaElement entries, wraps each one with status Uknown and starts the worker. The DoWork
 * loop hands each finished item to ProgressChanged, which updates the entity, sets its status,
 * broadcasts a MediaItemChanged message and advances the counter. RunWorkerCompleted marks
 * leftover items as Error when the loop threw, then sets IsComplete; ClosingCommand asks for
 * cancellation.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using MetaVideoEditorEvolved.Entity;
using MetaVideoEditorEvolved.Helper;
using MetaVideoEditorEvolved.Messages;
using MetaVideoEditorEvolved.UI;
using MetaVideoEditorEvolved.UI.Entity;
using mveEngine;

namespace MetaVideoEditorEvolved.ViewModel
{
    public class MultiAutoSearchVM : ViewModelBase
    {
        private ObservableCollection<MultiAutoSearchItem> items;

        private MultiAutoSearchItem selectedItem;

        private BackgroundWorker bwAutoSearch;

        private int progressBarValue;

        private int progressBarMaximum;

        private bool isComplete;

        public MultiAutoSearchVM(List<MediaItemBaseEntity> items, bool isSaveAction)
        {
            IsComplete = false;
            // Non-video entries are dropped here, so ProgressBarMaximum counts only wrapped items;
            // for example, 5 inputs of which 3 are VideoMediaElement give a maximum of 3.
            this.items = new ObservableCollection<MultiAutoSearchItem>(
                (from it in items
                 where it is VideoMediaElement
                 select new MultiAutoSearchItem
                     {
                         Status = ActionStatus.Uknown,
                         Item = it as VideoMediaElement
                     }).ToList());
            ProgressBarMaximum = this.items.Count;
            this.bwAutoSearch = new BackgroundWorker();
            this.bwAutoSearch.WorkerSupportsCancellation = true;
            this.bwAutoSearch.WorkerReportsProgress = true;
            // This also runs after a cancellation or a normal finish; in those cases Error is
            // null, and any items the loop never reached keep status Uknown.
            this.bwAutoSearch.RunWorkerCompleted += (o1, args1) =>
                {
                    if (args1.Error != null)
                    {
                        Logger.LoggerInstance.ReportException("Error in " + this.TitleWindow, args1.Error);
                        // Only items still at Uknown become Error, so items already reported as
                        // Success or Error keep their status when the loop fails partway.
                        foreach (var mami in this.Items.Where(i => i.Status == ActionStatus.Uknown))
                        {
                            mami.Status = ActionStatus.Error;
                            Messenger.Default.Send<MediaItemChanged>(new MediaItemChanged(mami));
                        }
                    }

                    this.IsComplete = true;
                };
            // BackgroundWorker raises ProgressChanged on the synchronization context captured by
            // RunWorkerAsync, so when the worker is started from the UI thread these updates run
            // there. The shape of UserState depends on isSaveAction and must match what DoWork
            // passes to ReportProgress.
            this.bwAutoSearch.ProgressChanged += (o, args) =>
                {
                    if (!isSaveAction)
                    {
                        var it = args.UserState as object[];
                        var mami = it[0] as MultiAutoSearchItem;
                        var itemResult = it[1] as Item;
                        itemResult.CopyToMediaUiEntity(mami.Item);
                        // Success depends on whether copying the search result marked the entity
                        // as changed; a result that alters nothing counts as Error.
                        if (mami.Item.HasChanged)
                        {
                            mami.Status = ActionStatus.Success;
                        }
                        else
                        {
                            mami.Status = ActionStatus.Error;
                        }

                        Messenger.Default.Send<MediaItemChanged>(new MediaItemChanged(mami));
                    }
                    else
                    {
                        var mami = args.UserState as MultiAutoSearchItem;
                        mami.Status = ActionStatus.Success;
                        // Clearing HasChanged after the save marks the entity as matching what was
                        // written.
                        mami.Item.HasChanged = false;
                        Messenger.Default.Send<MediaItemChanged>(new MediaItemChanged(mami));
                    }

                    // This is incremented once per reported item, so after a full run it equals
                    // ProgressBarMaximum.
                    this.ProgressBarValue += 1;
                };
            this.bwAutoSearch.DoWork += (s, e) =>
                {
                    foreach (var mami in Items)
                    {
                        // Cancellation is checked only before each item starts; an item already
                        // being searched or saved finishes and is still reported.
                        if (!this.bwAutoSearch.CancellationPending)
                        {
                            if (!isSaveAction)
                            {
                                var itemResult = this.CreateKernelHelper().AutoSearchMediaItem(mami.Item);
                                // CreateKernelHelper is called per use, so the search and the sync
                                // go through separate helper instances.
                                this.CreateKernelHelper().SyncItemToEngine(itemResult);
                                this.bwAutoSearch.ReportProgress(0, new object[] { mami, itemResult });
                            }
                            else
                            {
                                this.CreateKernelHelper().SaveItem(mami.Item);

                                this.bwAutoSearch.ReportProgress(0, mami);
                            }
                        }
                        else
                        {
                            break;
                        }
                    }
                };

            this.DoubleClickListBox = new RelayCommand(
                () =>
                {
                },
                () => !isSaveAction && this.SelectedItem != null);

            this.ClosingCommand = new RelayCommand(() =>
                {
                    // Cancellation takes effect only at the next item boundary in DoWork, and
                    // RunWorkerCompleted still fires afterwards.
                    if (this.bwAutoSearch != null)
                    {
                        this.bwAutoSearch.CancelAsync();
                    }
                });

            this.CloseCommand = new RelayCommand(() => Messenger.Default.Send(new CloseMessage { WindowToClose = WindowType.MultiAutoSearch }));

            // The worker is started last, after every handler and command is in place, so no
            // worker event fires before its handler is attached.
            this.bwAutoSearch.RunWorkerAsync();
        }

        public ICommand DoubleClickListBox { get; set; }

        /// <summary>
        /// A derived class can override this to supply a different IKernelHelper; the default
        /// creates a new KernelHelper on every call.
        /// </summary>
        protected virtual IKernelHelper CreateKernelHelper()
        {
            return new KernelHelper();
        }

        /// <summary>
        /// Produces text such as "3/10" from the current value and the maximum; both setters raise
        /// a change for it so bound text refreshes.
        /// </summary>
        public string ProgressValue
        {
            get
            {
                return string.Format("{0}/{1}", this.ProgressBarValue, this.ProgressBarMaximum);
            }
        }

        public bool IsComplete
        {
            get
            {
                return this.isComplete;
            }

            set
            {
                this.isComplete = value;
                this.RaisePropertyChanged("IsComplete");
            }
        }

        public int ProgressBarValue
        {
            get
            {
                return this.progressBarValue;
            }

            set
            {
                this.progressBarValue = value;
                this.RaisePropertyChanged("ProgressBarValue");
                this.RaisePropertyChanged("ProgressValue");
            }
        }

        public int ProgressBarMaximum
        {
            get
            {
                return this.progressBarMaximum;
            }

            set
            {
                this.progressBarMaximum = value;
                this.RaisePropertyChanged("ProgressBarMaximum");
                this.RaisePropertyChanged("ProgressValue");
            }
        }

        public ObservableCollection<MultiAutoSearchItem> Items
        {
            get
            {
                return this.items;
            }

            set
            {
                this.items = value;
                this.RaisePropertyChanged("Items");
            }
        }

        public MultiAutoSearchItem SelectedItem
        {
            get
            {
                return this.selectedItem;
            }

            set
            {
                this.selectedItem = value;
                this.RaisePropertyChanged("SelectedItem");
            }
        }

        public string TitleWindow
        {
            get
            {
                // Looks up the localized title by key from the engine kernel; it is also used as
                // context in the error log message.
                return mveEngine.Kernel.Instance.GetString("MultiAutoSearchTitle");
            }
        }

        public ICommand ClosingCommand { get; set; }

        public ICommand CloseCommand { get; set; }
    }
}
