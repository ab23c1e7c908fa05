/*
 * Reports the feature the snap manager is currently snapping to, third in the left status bar
 * area. A snap feature event sets both the feature and the vertex, while a snap vertex event sets
 * only the vertex; a null feature hides the item. The caption is the feature's ToString, except
 * for feature types listed as detailed points in the current project's configuration, which show
 * the layer name, the number and the description attributes. The vertex Z value is appended when
 * it is defined. A "* " prefix marks that the snap manager counts more than one snap vertex.
 */
using System.Collections.Generic;
using System.Linq;
using DevExpress.Mvvm;
using ESRI.ArcGIS.Client.Geometry;
using Welnevel.Ted.Editor.Assets;
using Welnevel.Ted.Editor.Managers.Projects;
using Welnevel.Ted.Editor.Widgets.Snapping;
using Welnevel.Ted.Editor.Widgets.StatusBar.Base;

namespace Welnevel.Ted.Editor.Widgets.StatusBar
{
    public class SnapInfoStatusBarItem : StatusBarItemViewModel
    {
        private TedFeature _feature;
        private MapPoint _snapVertex;

        private readonly ISnapManager _snapManager;
        private readonly IProjectManager _projectManager;

        public SnapInfoStatusBarItem(ISnapManager snapManager, 
            IProjectManager projectManager) : base(StatusBarPosition.Left,2)
        {
            _snapManager = snapManager;
            _projectManager = projectManager;
            _snapManager.SnapFeatureChanged += _snapManager_SnapFeatureChanged;
            _snapManager.SnapVertexChanged += _snapManager_SnapVertexChanged;
        }

        private void _snapManager_SnapFeatureChanged(object sender, SnapFeatureChangedEventArgs e)
        {
            Feature = e.Feature;
            SnapVertex = e.Vertex;
        }

        private void _snapManager_SnapVertexChanged(object sender, SnapFeatureChangedEventArgs e)
        {
            SnapVertex = e.Vertex;
        }

        public override bool IsVisible => Feature != null;

        public override string Content
        {
            get
            {
                if (Feature == null)
                {
                    return null;
                }
                // The count is read each time Content is evaluated, not stored, so it reflects the
                // manager's state at that moment.
                var sign = _snapManager.TotalSnapVerticesCount > 1 ? "* " : string.Empty;
                return string.Format("{0}SNAP: {1}", sign, GetFeatureCaption(Feature, SnapVertex));
            }
        }

        public TedFeature Feature
        {
            get { return _feature; }
            set
            {
                _feature = value;
                RaisePropertiesChanged(()=>Feature,()=>Content,()=>IsVisible);
            }
        }

        public MapPoint SnapVertex
        {
            get { return _snapVertex; }
            set
            {
                _snapVertex = value;
                RaisePropertiesChanged(() => SnapVertex,()=>Content);
            }
        }

        private bool IsDetailedPoint(TedFeature feature)
        {
            // The current project's configuration is read on every call; an empty code list means
            // no feature is a detailed point.
            IList<int> detailedPointsFeatureTypeCodes = _projectManager.CurrentProject.Configuration.DetailedPointsFeatureTypeCodes;
            if (!detailedPointsFeatureTypeCodes.Any())
            {
                return false;
            }

            // The as int? cast yields null for any value that is not a boxed int, such as a long
            // or a string, so such features are never treated as detailed points.
            int? featureTypeCode = feature.FeatureTypeCode as int?;
            return featureTypeCode.HasValue && detailedPointsFeatureTypeCodes.Contains(featureTypeCode.Value);
        }

        private string GetFeatureCaption(TedFeature feature, MapPoint snapVertex)
        {
            var result = IsDetailedPoint(feature) ? GetDetailedPointCaption(feature) : feature.ToString();
            // A missing vertex or a NaN Z leaves the caption without a height; a Z of 12.3 appends
            // "; Z=12.30 m".
            if(snapVertex==null || double.IsNaN(snapVertex.Z))
            {
                return result;
            }

            return string.Format("{0}; Z={1:n2} m", result, snapVertex.Z);
        }

        private string GetDetailedPointCaption(TedFeature feature)
        {
            // A null number attribute is shown as "-", and a null or empty description is dropped,
            // giving "Layer; label=12" rather than "Layer; label=12; text"; the label is
            // Messages.Number upper-cased.
            var number = feature.Attributes[_projectManager.CurrentProject.Configuration.DetailedPointsNumberFieldName] ?? "-";
            var descriptionValue = feature.Attributes[_projectManager.CurrentProject.Configuration.DetailedPointsDescriptionFieldName];
            var description = descriptionValue == null ? string.Empty : descriptionValue.ToString();
            string result = string.Format("{0}; {1}={2}", feature.Layer.DisplayName, Messages.Number.ToUpper(), number);
            if (string.IsNullOrEmpty(description))
            {
                return result;
            }

            return result + "; " + description;
        }
    }
}
