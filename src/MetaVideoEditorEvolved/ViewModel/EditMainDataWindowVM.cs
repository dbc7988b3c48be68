/*
 * Backs a dialog for editing one media item's title, overview, running time and media type. The
 * constructor copies the current values from `MveItem` into the fields directly, so loading them
 * does not raise `IsDirty`. User edits go through the setters, and any change marks the view model
 * dirty, which enables Accept. Accept writes the values back, flags the item as changed, renames
 * the item to the new title and sends a close message. Cancel only sends the close message.
 */
using GalaSoft.MvvmLight;
using System.Linq;
using MetaVideoEditorEvolved.Messages;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Command;
using MetaVideoEditorEvolved.Entity;
using System.Collections.ObjectModel;
using MetaVideoEditorEvolved.Helper;

namespace MetaVideoEditorEvolved.ViewModel
{
    public class EditMainDataWindowVM : ViewModelBase
    {
        #region Fields

        private string title;
        private string overview;
        private bool isDirty;
        private int? runningTime;
        private MediaItem media;
        private string mediaType;
        /// <summary>
        /// Choices for `MediaType`: the kernel's known types plus DVD, Blu-ray and CD, with
        /// duplicates removed.
        /// </summary>
        private ObservableCollection<string> availableMediaTypes;

        #endregion

        public GalaSoft.MvvmLight.Command.RelayCommand CancelCommand
        {
            get { return cancelCommand; }
            set { cancelCommand = value; RaisePropertyChanged("CancelCommand"); }
        }

        public GalaSoft.MvvmLight.Command.RelayCommand AcceptChangeCommand
        {
            get { return acceptChangeCommand; }
            set { acceptChangeCommand = value; RaisePropertyChanged("AcceptChangeCommand"); }
        }

        public ObservableCollection<string> AvailableMediaTypes
        {
            get { return availableMediaTypes; }
            set
            {
                // Compares references, so only assigning a different collection marks the view
                // model dirty.
                if (availableMediaTypes != value)
                {
                    availableMediaTypes = value;
                    RaisePropertyChanged("AvailableMediaTypes");
                    IsDirty = true;
                }
            }
        }

        public string MediaType
        {
            get { return mediaType; }
            set
            {
                // An assignment that changes nothing neither raises a notification nor sets
                // `IsDirty`. The other editable properties follow the same pattern.
                if (mediaType != value)
                {
                    mediaType = value;
                    RaisePropertyChanged("MediaType");
                    IsDirty = true;
                }
            }
        }

        public string Title
        {
            get { return title; }
            set
            {
                if (title != value)
                {
                    title = value;
                    RaisePropertyChanged("Title");
                    IsDirty = true;
                }
            }
        }

        public int? RunningTime
        {
            get
            {
                return runningTime;
            }
            set
            {
                // Nullable comparison: going from null to 90, or from 90 to null, counts as a
                // change, while assigning null over null does not.
                if (runningTime != value)
                {
                    runningTime = value;
                    RaisePropertyChanged("RunningTime");
                    IsDirty = true;
                }
            }
        }


        public string Overview
        {
            get { return overview; }
            set
            {
                if (overview != value)
                {
                    overview = value;
                    RaisePropertyChanged("Overview");
                    IsDirty = true;
                }
            }
        }

        public bool IsDirty
        {
            get { return isDirty; }
            // Always raises the change notification, even when the value stays the same.
            set { isDirty = value; RaisePropertyChanged("IsDirty"); }
        }

        private GalaSoft.MvvmLight.Command.RelayCommand acceptChangeCommand;
        private GalaSoft.MvvmLight.Command.RelayCommand cancelCommand;

        public EditMainDataWindowVM(MediaItem media)
        {
            this.media = media;

            // Without an `MveItem`, all four fields keep their defaults of null.
            if (this.media.MveItem != null)
            {
                title = this.media.MveItem.Title;
                overview = this.media.MveItem.Overview;
                runningTime = this.media.MveItem.RunningTime;
                mediaType = this.media.MveItem.Mediatype;
            }

            // Obtained through an overridable factory, so a subclass can supply another
            // `IKernelHelper`.
            var helper = CreateKernelHelper();

            Collection<string> mediaTypes = helper.ExtractAvailableMediaTypes();
            // Adds the DVD, Blu-ray and CD names as localized strings. They may repeat names
            // already in the extracted list, which the `Distinct` pass below removes.
            mediaTypes.Add(helper.GetString("MediaTypeDvd"));
            mediaTypes.Add(helper.GetString("MediaTypeBlueRay"));
            mediaTypes.Add(helper.GetString("MediaTypeCd"));

            // Assigned to the field, not the property, so building the list does not set
            // `IsDirty`.
            availableMediaTypes = new ObservableCollection<string>();
            // remove duplicates
            foreach (string type in mediaTypes.Distinct())
            {
                availableMediaTypes.Add(type);
            }


            this.acceptChangeCommand = new RelayCommand(() =>
            {
                // Sets `HasChanged` before copying the values back, so the item is flagged as
                // modified. `media.Name` is also set to the new title.
                this.media.MveItem.HasChanged = true;
                this.media.MveItem.Title = this.Title;
                this.media.Name = this.Title;
                this.media.MveItem.Overview = this.Overview;
                this.media.MveItem.RunningTime = this.RunningTime;
                this.media.MveItem.Mediatype = this.MediaType;

                CloseMessage closeMessage = new CloseMessage();
                // Sent without setting `WindowToClose`, unlike the close messages in the other
                // windows.
                Messenger.Default.Send(closeMessage);
            }, () =>
            {
                // Accept stays disabled until some edit has set `IsDirty`.
                return IsDirty;
            }
            );
            this.cancelCommand = new RelayCommand(() =>
            {
                CloseMessage closeMessage = new CloseMessage();
                Messenger.Default.Send(closeMessage);
            });
        }

        /// <summary>
        /// Default factory used by the constructor to get the kernel helper.
        /// </summary>
        protected virtual IKernelHelper CreateKernelHelper() { return new KernelHelper(); }
    }
}
