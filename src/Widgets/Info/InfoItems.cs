/*
 * Read-only tree nodes shown in the info panel after a map click. InfoLayerGroup nodes mirror TOC
 * groups and hold child nodes in Items. InfoLayer nodes are leaves listing FeatureInfo rows for
 * the features hit in one layer. Each FeatureInfo reads its object id from the feature's
 * attributes and re-raises the feature's deleted-state event as a change of IsDeleted, so bound
 * views and command checks stay current while the result is shown.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using DevExpress.Mvvm;
using Welnevel.Ted.Editor.Managers.Projects;

namespace Welnevel.Ted.Editor.Widgets.Info
{
    internal abstract class InfoItem
    {
        public string Title => TocItem.Name;

        public bool ShowChildren { get; private set; }

        public TocItemViewModel TocItem { get; private set; }

        protected InfoItem(TocItemViewModel tocItem)
        {
            TocItem = tocItem;
            // The tree list's expand state field; with no public setter, every node starts
            // expanded and later user collapse is not pushed back.
            ShowChildren = true;
        }
    }

    internal class InfoLayerGroup : InfoItem
    {
        public IList<InfoItem> Items { get; private set; }

        public InfoLayerGroup(TocGroupViewModel tocGroup) : base(tocGroup)
        {
            Items = new List<InfoItem>();
        }
    }

    internal class InfoLayer : InfoItem
    {
        public IReadOnlyList<FeatureInfo> Features { get; private set; }

        public InfoLayer(TocLayerViewModel tocLayer, IEnumerable<TedFeature> features, Project currentProject) : base(tocLayer)
        {
            // The cast throws if the TOC layer does not wrap a TedFeatureLayer; the view model
            // only builds InfoLayer for feature layers.
            var featureLayer = (TedFeatureLayer)tocLayer.TedLayer;

            // Rows are sorted by ascending object id, so features 12, 3 and 7 appear as 3, 7, 12
            // whatever order the query returned.
            Features = new ReadOnlyCollection<FeatureInfo>(
                features.Select(feature => new FeatureInfo(tocLayer, feature, featureLayer)).OrderBy(x => x.FeatureObjectId).ToList());
        }
    }

    internal class FeatureInfo : BindableBase
    {
        public string Title { get; private set; }

        public TocLayerViewModel TocLayer { get; private set; }

        public TedFeature Feature { get; private set; }

        public int FeatureObjectId { get; private set; }

        public bool IsLocked => Feature.IsLocked;

        public bool IsDeleted => Feature.IsDeleted;

        public FeatureInfo(TocLayerViewModel tocLayer, TedFeature feature, TedFeatureLayer featureLayer)
        {
            TocLayer = tocLayer;
            Feature = feature;
            // The object id is read through the layer's configured id field and unboxed to int, so
            // a missing field or a non-int value throws here.
            FeatureObjectId = (int)feature.Attributes[featureLayer.LayerInfo.ObjectIdField];
            Title = FeatureObjectId.ToString(CultureInfo.InvariantCulture);

            // Only IsDeleted gets a change notification; Title, FeatureObjectId and IsLocked are
            // not re-raised by this class.
            Feature.DeletedStateChanged += (s, e) => RaisePropertyChanged(() => IsDeleted);
        }
    }
}
