/*
 * Pairs a UI video element with the outcome of an automatic search action. The status stays
 * Uknown, the default, until it is set to Success or Error.
 */
using MetaVideoEditorEvolved.UI.Entity;

namespace MetaVideoEditorEvolved.Entity
{
    public enum ActionStatus
    {
        Uknown,
        Success,
        Error
    }

    public class MultiAutoSearchItem
    {
        public ActionStatus Status { get; set; }

        public VideoMediaElement Item { get; set; }
    }
}
