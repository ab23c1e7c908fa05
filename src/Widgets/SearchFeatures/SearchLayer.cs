/*
 * Turns a TocLayerViewModel and a set of its features into search result entries. SearchLayer
 * builds one SearchFeatureInfo per feature. Each entry takes its title from the feature's
 * object-id attribute and passes the feature's deleted-state changes on to bound views as
 * IsDeleted notifications.
 */
using System.Linq;
using DevExpress.Mvvm;
using System.Collections.Generic;
using Welnevel.Ted.Editor.Managers.Projects;

namespace Welnevel.Ted.Editor.Widgets.SearchFeatures
{
    public class SearchLayer : SearchItem
    {
        public IReadOnlyList<SearchFeatureInfo> Features { get; private set; }

        public TedFeatureLayer FeatureLayer { get; private set; }

        public int ItemsCount { get { return Features.Count; } }

        public SearchLayer(TocLayerViewModel tocLayer, IEnumerable<TedFeature> features) : base(tocLayer)
        {
            // Throws InvalidCastException unless the layer's TedLayer is a TedFeatureLayer.
            FeatureLayer = (TedFeatureLayer)tocLayer.TedLayer;
            // ToList copies the features once, so later changes to the source sequence do not
            // reach Features.
            Features = new System.Collections.ObjectModel.ReadOnlyCollection<SearchFeatureInfo>(
                features.Select(feature => new SearchFeatureInfo(tocLayer, feature, FeatureLayer)).ToList());
        }
    }

    public class SearchFeatureInfo : BindableBase
    {
        public string Title { get; private set; }

        public TocLayerViewModel TocLayer { get; private set; }

        public TedFeatureLayer FeatureLayer { get; private set; }

        public TedFeature Feature { get; private set; }

        /// <summary>
        /// Read straight from the feature; no change notification is raised for it.
        /// </summary>
        public bool IsLocked { get { return Feature.IsLocked; } }

        public bool IsDeleted { get { return Feature.IsDeleted; } }

        public SearchFeatureInfo(TocLayerViewModel tocLayer, TedFeature feature, TedFeatureLayer featureLayer)
        {
            // Throws NullReferenceException if the object-id attribute value is null.
            Title = feature.Attributes[featureLayer.LayerInfo.ObjectIdField].ToString();
            TocLayer = tocLayer;
            FeatureLayer = featureLayer;
            Feature = feature;

            feature.DeletedStateChanged += feature_DeletedStateChanged;
        }

        void feature_DeletedStateChanged(object sender, System.EventArgs e)
        {
            RaisePropertyChanged(() => IsDeleted);
        }
    }
}
