/*
 * Wraps a TedFeature as a bindable attribute-table row that reads its id, attributes, geometry and
 * flags straight from the feature. The feature's selection and deletion events are relayed as
 * property-change notifications for IsSelected and IsDeleted, so bound views update without the
 * model keeping state of its own.
 */
using System.Collections.Generic;
using DevExpress.Mvvm;
using ESRI.ArcGIS.Client.Geometry;
using Welnevel.Ted.Editor.Managers.Projects;

namespace Welnevel.Ted.Editor.Widgets.AttributeTable
{
    public class AttributeTableFeatureModel : BindableBase
    {
        private readonly TedFeature _feature;

        public object ObjectId => _feature.ObjectId;
        public bool IsSelected => _feature.IsSelected;
        public bool IsDeleted => _feature.IsDeleted;
        public IReadOnlyDictionary<string, object> Attributes => _feature.Attributes;
        public Geometry Geometry => _feature.Geometry;

        public AttributeTableFeatureModel(TedFeature feature)
        {
            _feature = feature;

            // Only these two properties raise notifications; the other properties are re-read from
            // the feature only when a binding asks for them.
            _feature.SelectedStateChanged += (s, e) => RaisePropertyChanged(() => IsSelected);
            _feature.DeletedStateChanged += (s, e) => RaisePropertyChanged(() => IsDeleted);
        }

        public TedFeature GetFeature()
        {
            return _feature;
        }
    }
}
