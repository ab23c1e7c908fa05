/*
 * Groups search results into a tree that follows TocGroupViewModel nesting, with SearchLayer
 * leaves and nested SearchLayerGroup nodes in Items. ItemsCount and both commands walk this tree
 * recursively. A command changes deleted-feature visibility on each descendant layer that supports
 * it and is not already in the requested state, by running that layer's own show or hide command.
 */
using System.Linq;
using DevExpress.Mvvm;
using System.Collections.Generic;
using Welnevel.Ted.Editor.Managers.Projects;

namespace Welnevel.Ted.Editor.Widgets.SearchFeatures
{
    public class SearchLayerGroup : SearchItem
    {
        DelegateCommand _showDeletedFeaturesCommand;
        DelegateCommand _hideDeletedFeaturesCommand;

        public IList<SearchItem> Items { get; private set; }

        public int ItemsCount
        {
            get
            {
                // Counts features across the whole subtree: a group holding a layer of 3 features
                // and a subgroup with a layer of 2 yields 5. Items of other SearchItem types add
                // nothing.
                return Items.OfType<SearchLayer>().Sum(x => x.ItemsCount) +
                    Items.OfType<SearchLayerGroup>().Sum(x => x.ItemsCount);

            }
        }

        public SearchLayerGroup(TocGroupViewModel tocGroup) : base(tocGroup)
        {
            Items = new List<SearchItem>();
        }

        public DelegateCommand ShowDeletedFeaturesCommand
        {
            get
            {
                // Created on first access and cached, so repeated gets return the same command
                // instance.
                return _showDeletedFeaturesCommand ??
                      (_showDeletedFeaturesCommand = new DelegateCommand(
                                      () => ShowOrHideDeletedFeatures(Items, true),
                                      () => CanShowOrHideDeletedFeatures(Items, true)));
            }
        }

        public DelegateCommand HideDeletedFeaturesCommand
        {
            get
            {
                return _hideDeletedFeaturesCommand ??
                      (_hideDeletedFeaturesCommand = new DelegateCommand(
                                      () => ShowOrHideDeletedFeatures(Items, false),
                                      () => CanShowOrHideDeletedFeatures(Items, false)));
            }
        }
        bool CanShowOrHideDeletedFeatures(IList<SearchItem> searchItems, bool show)
        {
            // TocItem must be a TocLayerViewModel or the cast throws. A layer qualifies only if it
            // supports deleted features and its current state differs from the requested one.
            if (searchItems.OfType<SearchLayer>().Select(sl => (TocLayerViewModel)sl.TocItem).Any(tocLayer => tocLayer.CanShowDeletedFeatures() && tocLayer.ShowingDeletedFeatures != show))
                return true;
            // Recurses into subgroups, checking each against its own Items.
            if (searchItems.OfType<SearchLayerGroup>().Any(sg => sg.CanShowOrHideDeletedFeatures(sg.Items, show)))
                return true;

            return false;
        }

        void ShowOrHideDeletedFeatures(IList<SearchItem> searchItems, bool show)
        {
            foreach (var item in searchItems)
            {
                SearchLayer searchLayer = item as SearchLayer;
                SearchLayerGroup searchGroup = item as SearchLayerGroup;

                if (searchLayer != null)
                {
                    TocLayerViewModel tocLayer = (TocLayerViewModel)searchLayer.TocItem;
                    // Same test as the can-execute check, so layers already in the requested state
                    // are left alone.
                    if (tocLayer.CanShowDeletedFeatures() && tocLayer.ShowingDeletedFeatures != show)
                    {
                        if (show)
                            tocLayer.ShowDeletedFeaturesCommand.Execute(null);
                        else
                            tocLayer.HideDeletedFeaturesCommand.Execute(null);
                    }
                }
                else if (searchGroup != null)
                    ShowOrHideDeletedFeatures(searchGroup.Items, show);
            }
        }
    }
}
