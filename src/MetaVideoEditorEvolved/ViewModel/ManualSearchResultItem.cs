/*
 * Pairs one manual search result item with a flag recording whether it is checked.
 */
namespace MetaVideoEditorEvolved.ViewModel
{
    using MetaVideoEditorEvolved.UI.Entity;

    using mveEngine;

    public class ManualSearchResultItem
    {
        public Item ResultItem { get; set; }

        public bool IsChecked { get; set; }
    }
}
