/*
 * Compares the heights of line vertices in editable layers with the heights of survey points from
 * the detailed-points layers inside a validation area. Validate first picks one layer per
 * detailed-points feature type code and collects the heights found at each survey position. It
 * then checks every heighted vertex of the validated line features against survey points within
 * 0.01 in X and Y. Where the heights differ, a cloned geometry gets the candidate points spliced
 * in at that vertex and is returned with its feature. The tool is allowed only when the "Is3D"
 * setting is on, and can be activated only while a detailed-points layer exists.
 */
namespace Welnevel.Ted.Editor.Widgets.Tools.LocalValidations
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using ESRI.ArcGIS.Client.Geometry;
    using Assets;
    using Base;
    using Editor.Helpers;
    using Managers.Projects;
    using MapWindow;
    using Ribbon;
    using Services.API;
    using DevExpress.Mvvm;
    using Model.Enums;

    public class DetailedPointsCoordinatesValidationTool : LocalValidationBase
    {
        private readonly bool _fillZCoordinate;

        public DetailedPointsCoordinatesValidationTool(
            IProjectManager projectManager,
            IMapControl mapControl,
            IGeometryService geometryService,
            Func<IMessageBoxService> messageBoxServiceFactory) : base(
            projectManager,
            mapControl,
            geometryService,
            messageBoxServiceFactory,
            Messages.LocalValidationName_DetailedPointsCoordinates,
            RibbonPosition.LocalValidations,
            20,
            ApplicationIcons.DetailedPointsCoordinatesValidationIcon)
        {
            // Read once in the constructor, so an instance keeps the value it was built with even
            // if the setting later changes.
            _fillZCoordinate =
                ConfigurationHelper.GetBool("Is3D");
        }

        /// <summary>
        /// Survey heights always come from the detailed-points layers, whatever is passed in;
        /// tocLayers only supplies the lines to check.
        /// </summary>
        protected override IEnumerable<Tuple<TocLayerViewModel, TedFeature, IList<MapPoint>>> Validate(
            IList<TocLayerViewModel> tocLayers,
            Polygon validationArea) => CheckVertexHeights(tocLayers,
            GetReferencePointsWithHeights(GetDetailedPointsLayers(), validationArea), validationArea);

        protected override IEnumerable<TocLayerViewModel> GetTocLayersForValidation()
        { 
            var detPointsFeatureTypeCode = CurrentProject.Configuration.DetailedPointsFeatureTypeCodes;

            // Detailed-points layers are left out so survey points are never checked against
            // themselves; layers without a feature type code are kept.
            return CurrentProject.TocLayers.Where(x => x.CanBeEditable 
                                                       && (!x.FeatureTypeCode.HasValue || !detPointsFeatureTypeCode.Contains(x.FeatureTypeCode.Value)));
        }

        public override bool CanBeActivated()
        {
            // GetDetailedPointsLayers is lazy, so Any stops at the first matching layer.
            return base.CanBeActivated() && GetDetailedPointsLayers().Any();
        }

        public override bool IsAllowed() => _fillZCoordinate;

        private IEnumerable<TocLayerViewModel> GetDetailedPointsLayers()
        {
            var detPointsFeatureTypeCode = CurrentProject.Configuration.DetailedPointsFeatureTypeCodes;

            var detailedPointsLayers = CurrentProject.TocLayers.Where(x => x.FeatureTypeCode.HasValue && detPointsFeatureTypeCode.Contains(x.FeatureTypeCode.Value));
            // Grouping by code lets each feature type contribute one layer, even when several
            // layers share a code.
            foreach (var featureType in detailedPointsLayers.GroupBy(x => x.FeatureTypeCode.Value))
            {
                // Prefers the first editable layer of the group and falls back to the first one.
                yield return featureType.FirstOrDefault(x => x.CanBeEditable) ?? featureType.First();
            }
        }

        /// <summary>
        /// Heights of the survey points inside the area, by position (in the spatial reference of
        /// their layer); points without a height are left out.
        /// </summary>
        private IDictionary<MapPoint, ISet<double>> GetReferencePointsWithHeights(IEnumerable<TocLayerViewModel> detailedPointsLayers, Polygon validationArea)
        {
            var result = new Dictionary<MapPoint, ISet<double>>();

            foreach (var layer in detailedPointsLayers.Select(x => x.TedLayer).OfType<TedFeatureLayer>())
            {
                foreach (var point in layer.Features.Where(x => !x.IsDeleted).Select(x => x.Geometry).OfType<MapPoint>()
                    .Where(x => !double.IsNaN(x.Z) && EsriUtils.IsVertexInside(validationArea, x)))
                {
                    // The key takes the layer's spatial reference rather than the point's, so the
                    // Wkid filter in CheckVertexHeights matches survey points by their layer.
                    var key = new MapPoint(point.X, point.Y, layer.TedData.SpatialReference);
                    if (!result.ContainsKey(key))
                    {
                        result.Add(key, new HashSet<double>());
                    }

                    // The set drops only exactly equal heights, so 12.30 and 12.301 at one
                    // position are both kept.
                    result[key].Add(point.Z);
                }
            }

            return result;
        }

        /// <summary>
        /// The vertices of the line that carry a height, with that height; null when none does.
        /// </summary>
        private IList<KeyValuePair<MapPoint, double>> GetControlVertexHeights(PolylineViewModel polyline)
        {
            var controlVertices = polyline.Polyline.Paths.SelectMany(x => x).Where(x => !double.IsNaN(x.Z))
                .Select(x => new KeyValuePair<MapPoint, double>(x, x.Z)).ToList();

            // Returning null rather than an empty list lets the caller skip lines that have no
            // heighted vertex.
            return controlVertices.Any() ? controlVertices : null;
        }

        private IEnumerable<Tuple<TocLayerViewModel, TedFeature, IList<MapPoint>>> CheckVertexHeights(
            IEnumerable<TocLayerViewModel> layersForValidation,
            IDictionary<MapPoint,ISet<double>> referencePointsAndHeights, Polygon validationArea)
        {
            foreach (var layer in layersForValidation
                .Select(x => x.TedLayer)
                .OfType<TedFeatureLayer>()
                .Where(x => x.GeometryType == GeometryTypeEnum.Line))
            {
                // Only survey points whose layer has the line layer's Wkid are compared; nothing
                // is reprojected.
                var layerReferencePoints = referencePointsAndHeights.Keys.Where(referencePoint =>
                    referencePoint.SpatialReference.Wkid == layer.TedData.SpatialReference.Wkid).ToList();

                if (!layerReferencePoints.Any())
                {
                    continue;
                }

                // This is a bounding-box test, so it is looser than the polygon test applied to
                // the survey points.
                foreach (var feature in layer.Features.Where(x => !x.IsDeleted && x.Geometry.Extent.Intersects(validationArea.Extent)))
                {
                    var newVertices = new List<MapPoint>();

                    // The cast assumes each feature of a line layer is a PolylineViewModel; any
                    // other type throws InvalidCastException.
                    var controlVerticesHeights = GetControlVertexHeights((PolylineViewModel)feature);

                    if (controlVerticesHeights == null)
                    {
                        continue;
                    }

                    foreach (var controlVertexHeights in controlVerticesHeights)
                    {
                        var controlVertex = controlVertexHeights.Key;
                        // The tolerance applies to each axis separately, giving a 0.02-wide square
                        // around the vertex.
                        var matchingReferencePoints = layerReferencePoints.Where(v =>
                            Math.Abs(v.X - controlVertex.X) < 0.01 && Math.Abs(v.Y - controlVertex.Y) < 0.01).ToArray();
                        for (int i = 0; i < matchingReferencePoints.Length; i++)
                        {
                            // Only the first height of the reference set is compared, against the
                            // Z of the control vertex at this point.
                            var containsSameHeight =
                                Math.Abs(controlVertexHeights.Value - referencePointsAndHeights[matchingReferencePoints[i]].First()) <
                                0.01;

                            // Example: a vertex with Z 5.00 meets a set holding 5.30 and 5.60. If
                            // First yields 5.30, the difference of 0.30 adds two points at the
                            // vertex's X and Y, one at 5.30 and one at 5.60. If First matches,
                            // nothing is added, even when other heights in the set differ.
                            if (!containsSameHeight)
                            {
                                foreach (var height in referencePointsAndHeights[matchingReferencePoints[i]])
                                {
                                    newVertices.Add(new MapPoint(controlVertex.X, controlVertex.Y, height, controlVertex.SpatialReference));
                                }
                            }
                        }
                    }

                    // Edits go to a clone, so the feature's own geometry stays unchanged.
                    var geometry = (Polyline)feature.Geometry.Clone();
                    if (newVertices.Count > 0)
                    {
                        // Reference positions come first, so the points spliced in below start
                        // with the reference position, which has no Z, followed by the new
                        // heighted points.
                        var heightCandidates = layerReferencePoints.Concat(newVertices).ToList();

                        foreach (var path in geometry.Paths)
                        {
                            // Membership is exact and X and Y are tested independently; new
                            // vertices copy their control vertex's X and Y, so they match the path
                            // they came from.
                            var incidentVertices = newVertices
                                .Where(v => path.Select(x => x.X).Contains(v.X) && path.Select(x => x.Y).Contains(v.Y)).ToList();

                            foreach (var incidentVertex in incidentVertices)
                            {
                                var possibleHeightValues = heightCandidates.Where(v =>
                                    Math.Abs(v.X - incidentVertex.X) < 0.01 && Math.Abs(v.Y - incidentVertex.Y) < 0.01).ToList();
                                
                                // Only the first vertex within tolerance is found, so a path that
                                // passes the same position twice is changed only at the first
                                // occurrence.
                                var index = path.ToList().FindIndex(v => Math.Abs(v.X - incidentVertex.X) < 0.01 && Math.Abs(v.Y - incidentVertex.Y) < 0.01);

                                // The reference positions in heightCandidates carry no height, so
                                // they never count as a matching height.
                                if (index >= 0 &&
                                    !possibleHeightValues.Select(x => x.Z).Contains(path[index].Z) &&
                                    possibleHeightValues.Select(x => x.Z)
                                        .All(x => double.IsNaN(x) || Math.Abs(x - path[index].Z) > 0.01))
                                {
                                    // Continuing the example: the candidates are the reference
                                    // position and the points at 5.30 and 5.60, so the 5.00 vertex
                                    // is replaced by these three in that order. Later indices of
                                    // the path shift as a result. A second incident vertex at the
                                    // same spot then finds the inserted reference position. Its
                                    // NaN Z counts as contained because double equality treats NaN
                                    // as equal to NaN, so the path is left unchanged.
                                    path.RemoveAt(index);
                                    for (var j = 0; j < possibleHeightValues.Count; j++)
                                    {
                                        path.Insert(index + j, possibleHeightValues[j]);
                                    }
                                }
                            }
                        }

                        // Only features that gained a new vertex are yielded, and the points of
                        // all paths are returned as one flat list with no path boundaries.
                        yield return Tuple.Create(layer.TocLayerViewModel, feature, geometry.Paths.SelectMany(x => x).ToList() as IList<MapPoint>);
                    }
                }
            }
        }
    }
}
