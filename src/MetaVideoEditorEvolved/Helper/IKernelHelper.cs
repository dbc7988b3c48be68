/*
 * Operations the UI needs from the engine: auto searching and saving a video element, syncing an
 * engine item, listing media types and looking up strings by key.
 */
using System.Collections.ObjectModel;
using MetaVideoEditorEvolved.UI.Entity;
using mveEngine;

namespace MetaVideoEditorEvolved.Helper
{
    public interface IKernelHelper
    {
        Item AutoSearchMediaItem(VideoMediaElement itemToSearch);

        void SyncItemToEngine(Item newItem);

        void SaveItem(VideoMediaElement item);

        Collection<string> ExtractAvailableMediaTypes();

        string GetString(string key);
    }
}
