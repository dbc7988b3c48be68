/*
 * Drives a manual metadata search for one video item and applies the chosen results back to it.
 * The constructor seeds TitleSearch from the item, defines SearchCommand, then runs the same
 * search once. Each search replaces SearchResults with unchecked entries. ConfirmResultCommand
 * merges every checked result, while UpdateItemSelected applies only SearchResultSelected. Both
 * update the matching engine item, sync it, copy it back onto the UI entity through the dispatcher
 * and flag it as changed. Every step runs inside a modal WaitingWindow.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using MetaVideoEditorEvolved.Helper;
using MetaVideoEditorEvolved.Messages;
using MetaVideoEditorEvolved.UI;
using MetaVideoEditorEvolved.UI.Entity;
using MetaVideoEditorEvolved.UI.Helper;
using mveEngine;

namespace MetaVideoEditorEvolved.ViewModel
{
    public class SearchVM : ViewModelBase
    {
        private ObservableCollection<ManualSearchResultItem> searchResults;

        private string titleSearch;

        private KernelHelper kernelHelper;

        private BackgroundWorker backgroundWorker;

        private VideoMediaElement currentItem;

        private ManualSearchResultItem searchResultSelected;

        public SearchVM(VideoMediaElement item)
        {
            // Starts as an empty collection, so SearchResults is never null before the first
            // search replaces it.
            this.searchResults = new ObservableCollection<ManualSearchResultItem>();
            this.kernelHelper = new KernelHelper();
            this.backgroundWorker = new BackgroundWorker();
            this.currentItem = item;
            this.TitleSearch = item.Title;

            // Searching is allowed only while TitleSearch is non-empty; the query runs inside a
            // modal WaitingWindow, and ShowDialog returns when the window closes.
            this.SearchCommand = new RelayCommand(() => new WaitingWindow(() =>
                {
                    var toSearch = new Item { Title = this.TitleSearch };
                    // Only movie items get an entity type on the query; other items are searched
                    // by title alone.
                    if (item is MovieMediaItem)
                    {
                        toSearch.Type = EntityUiHelper.RetrieveEntityType(item);
                    }

                    // The whole collection is replaced rather than cleared, and each new entry
                    // starts unchecked, so earlier checks are lost on every search.
                    this.SearchResults = new ObservableCollection<ManualSearchResultItem>(
                        ProvidersUtil.FindPossible(
                        toSearch).Select(i => new ManualSearchResultItem
                                {
                                    ResultItem = i,
                                    IsChecked = false
                                }));
                }, string.Empty).ShowDialog(), 
                () => !string.IsNullOrEmpty(this.TitleSearch));

            // Runs the same query once during construction, so the window opens with results for
            // the item's own title.
            new WaitingWindow(
                () =>
                {
                    var toSearch = new Item { Title = this.TitleSearch };
                    if (item is MovieMediaItem)
                    {
                        toSearch.Type = EntityUiHelper.RetrieveEntityType(item);
                    }

                    this.SearchResults = new ObservableCollection<ManualSearchResultItem>(
                        ProvidersUtil.FindPossible(
                        toSearch).Select(i => new ManualSearchResultItem
                        {
                            ResultItem = i,
                            IsChecked = false
                        }));
                }, string.Empty).ShowDialog();

            // This command is enabled only while at least one result is checked.
            this.ConfirmResultCommand = new RelayCommand(() => new WaitingWindow(() =>
                {
                    var newItem = new Item();
                    // Each checked result is fetched in full and merged into the same newItem in
                    // collection order, so several results combine into one item.
                    foreach (var res in this.SearchResults.Where(res => res.IsChecked))
                    {
                        ProvidersUtil.UpdateItem(
                            newItem,
                            ProvidersUtil.Fetch(res.ResultItem));
                    }

                    // The engine item is matched by comparing its Id string with the UI item's Id;
                    // First throws if no engine item matches.
                    var currentItemKernel =
                        KernelSessionManager.SessionInstance.RealKernel.ItemCollection.ItemsList.First(media => media.Id == item.Id.ToString());
                    var updatedItem = currentItemKernel.UpdateItem(newItem);
                    this.kernelHelper.SyncItemToEngine(updatedItem);
                    // The bound UI entity is modified through the UI dispatcher, and
                    // IsCheckedForUpdate and HasChanged mark it as changed and selected for
                    // update.
                    DispatcherHelper.UIDispatcher.Invoke(new Action(() =>
                        {
                            updatedItem.CopyToMediaUiEntity(this.currentItem);
                            this.currentItem.IsCheckedForUpdate = true;
                            this.currentItem.HasChanged = true;
                        }));

                    // Closes the search window only after the update; UpdateItemSelected sends no
                    // such message.
                    Messenger.Default.Send(new CloseMessage { WindowToClose = WindowType.Search });
                }, string.Empty).ShowDialog(),
                () => this.SearchResults.Where(i => i.IsChecked).Any());
        }

        /// <summary>
        /// Applies the single SearchResultSelected rather than the checked set; it must be non-null
        /// before this is called, since its ResultItem is read without a check.
        /// </summary>
        public void UpdateItemSelected()
        {
            new WaitingWindow(() =>
            {
                var fetchedItem = ProvidersUtil.Fetch(this.searchResultSelected.ResultItem);
                var currentItemKernel =
                            KernelSessionManager.SessionInstance.RealKernel.ItemCollection.ItemsList.First(media => media.Id == this.currentItem.Id.ToString());
                var newItem = currentItemKernel.UpdateItem(fetchedItem);
                this.kernelHelper.SyncItemToEngine(newItem);

                DispatcherHelper.UIDispatcher.Invoke(new Action(() =>
                {
                    newItem.CopyToMediaUiEntity(this.currentItem);
                    this.currentItem.IsCheckedForUpdate = true;
                    this.currentItem.HasChanged = true;
                }));
            }, string.Empty).ShowDialog();
        }

        public string TitleSearch
        {
            get
            {
                return this.titleSearch;
            }

            set
            {
                this.titleSearch = value;
                this.RaisePropertyChanged("TitleSearch");
            }
        }

        public ObservableCollection<ManualSearchResultItem> SearchResults
        {
            get
            {
                return this.searchResults;
            }

            set
            {
                this.searchResults = value;
                this.RaisePropertyChanged("SearchResults");
            }
        }

        public ManualSearchResultItem SearchResultSelected
        {
            get
            {
                return this.searchResultSelected;
            }

            set
            {
                this.searchResultSelected = value;
                this.RaisePropertyChanged("SearchResultSelected");
            }
        }

        public string TitleWindow
        {
            get
            {
                return mveEngine.Kernel.Instance.GetString("SearchTitle");
            }
        }

        public ICommand SearchCommand { get; private set; }

        public ICommand ConfirmResultCommand { get; private set; }
    }
}
