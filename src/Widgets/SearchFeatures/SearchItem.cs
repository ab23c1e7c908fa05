/*
 * Base for search tree items that wrap a TocItemViewModel. Title reads the item's Name on every
 * get. ShowChildren is set true in the constructor, and only this class can change it.
 */
using Welnevel.Ted.Editor.Managers.Projects;

namespace Welnevel.Ted.Editor.Widgets.SearchFeatures
{
    public abstract class SearchItem
    {
        public string Title { get { return TocItem.Name; } }

        public bool ShowChildren { get; private set; }

        public TocItemViewModel TocItem { get; private set; }

        protected SearchItem(TocItemViewModel tocItem)
        {
            TocItem = tocItem;
            ShowChildren = true;
        }
    }
}
