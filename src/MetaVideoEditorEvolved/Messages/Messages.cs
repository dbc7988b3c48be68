/*
 * Message payloads. One names the kind of window to close; the other carries an auto search item
 * whose state changed, set once in the constructor.
 */
using MetaVideoEditorEvolved.Entity;

namespace MetaVideoEditorEvolved.Messages
{
    public enum WindowType
    {
        EditMainData,
        MultiAutoSearch,
        Search,
        ConfigWizard,
        SettingsWindow,
        CreateMediaFolderWindow
    }

    public class CloseMessage
    {
        public WindowType WindowToClose { get; set; }
    }

    public class MediaItemChanged
    {
        public MediaItemChanged(MultiAutoSearchItem item)
        {
            this.Item = item;
        }

        public MultiAutoSearchItem Item { get; private set; }
    }
}
