/*
 * Reports, for each non-deleted polyline feature, the ends that lie inside the validation area and
 * touch no other vertex. CheckFreeEnds first gathers a pool of vertices from all non-deleted
 * features whose extent meets the area's extent. It then walks each layer's features, skips closed
 * polylines, and compares each path end against that pool within 0.01 map units. Z takes part in
 * the comparison only when the ValidateIn3D setting is on, and each feature with at least one free
 * end is yielded with its layer and those points.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Mvvm;
using ESRI.ArcGIS.Client.Geometry;
using Welnevel.Ted.Editor.Assets;
using Welnevel.Ted.Editor.Helpers;
using Welnevel.Ted.Editor.Managers;
using Welnevel.Ted.Editor.Managers.Projects;
using Welnevel.Ted.Editor.Ribbon;
using Welnevel.Ted.Editor.Services.API;
using Welnevel.Ted.Editor.Widgets.MapWindow;
using Welnevel.Ted.Editor.Widgets.Tools.LocalValidations.Base;

namespace Welnevel.Ted.Editor.Widgets.Tools.LocalValidations
{
    public class FreeEndsValidationTool : LocalValidationBase
    {
        /// <summary>
        /// Read once at construction, this setting decides whether Z takes part in matching and
        /// whether reported free ends carry a Z value.
        /// </summary>
        private readonly bool _validateIn3D;

        public FreeEndsValidationTool(
            IProjectManager projectManager,
            IMapControl mapControl,
            IGeometryService geometryService,
            Func<IMessageBoxService> messageBoxServiceFactory)
            : base(
                projectManager,
                mapControl,
                geometryService,
                messageBoxServiceFactory,
                Messages.LocalValidationName_FreeEnds,
                RibbonPosition.LocalValidations,
                10,
                ApplicationIcons.FreeEndsValidationIcon)
        {
            _validateIn3D = ConfigurationHelper.GetBool("ValidateIn3D");
        }

        protected override IEnumerable<Tuple<TocLayerViewModel, TedFeature, IList<MapPoint>>> Validate(
            IList<TocLayerViewModel> tocLayers,
            Polygon validationArea)
        {
            return CheckFreeEnds(tocLayers, validationArea);
        }

        /// <summary>
        /// This is an iterator, so nothing, including the vertex pool, is computed until the caller
        /// starts enumerating; each layer's TedLayer is cast to TedFeatureLayer, so any other layer
        /// type throws InvalidCastException.
        /// </summary>
        private IEnumerable<Tuple<TocLayerViewModel, TedFeature, IList<MapPoint>>> CheckFreeEnds(
            IList<TocLayerViewModel> tocLayers,
            Polygon valiadationArea)
        {
            var vertices = GetVerticesFromAllFeatures(tocLayers, valiadationArea);

            foreach (var tocLayer in tocLayers)
            {
                // Features are not filtered by extent here; ends outside the area are dropped one
                // by one below.
                foreach (var feature in ((TedFeatureLayer)tocLayer.TedLayer).Features.Where(x => !x.IsDeleted))
                {
                    var polyline = (Polyline)feature.Geometry.Clone();
                    var ends = GetPolylineEnds(polyline);
                    if (GeometryUtils.IsPolylineClosed(polyline))
                    {
                        continue;
                    }

                    var freeEnds = new List<MapPoint>();
                    foreach (var end in ends)
                    {
                        if (!EsriUtils.IsVertexInside(valiadationArea, end))
                        {
                            continue;
                        }

                        // Without 3D, Z is dropped from the end; the polyline is a copy, so the
                        // feature keeps its heights.
                        if (!_validateIn3D)
                        {
                            end.HasZ = false;
                        }

                        // A match needs both X and Y within 0.01, so an end at (100.000, 200.000)
                        // matches a vertex at (100.005, 200.003).
                        var match = vertices.Where(x => Math.Abs(x.Key.X - end.X) < 0.01
                                                        && Math.Abs(x.Key.Y - end.Y) < 0.01);

                        if (_validateIn3D)
                        {
                            // In 3D mode, pool vertices whose Z is NaN never match.
                            match = match.Where(x => !double.IsNaN(x.Key.Z) && Math.Abs(x.Key.Z - end.Z) < 0.01);
                        }

                        // The end is itself a vertex of its own feature and so normally matches
                        // once; a second match means another vertex sits on it, so the end is not
                        // free.
                        if (match.Count() > 1)
                        {
                            continue;
                        }

                        // A new point is built for the result, and Z is copied only in 3D mode.
                        var freeEnd = new MapPoint(end.X, end.Y);
                        if (_validateIn3D)
                        {
                            freeEnd.Z = end.Z;
                        }

                        freeEnds.Add(freeEnd);
                    }

                    if (freeEnds.Any())
                    {
                        yield return new Tuple<TocLayerViewModel, TedFeature, IList<MapPoint>>(
                            tocLayer,
                            feature,
                            freeEnds);
                    }
                }
            }
        }

        /// <summary>
        /// Yields each path's first vertex and, when the path has more than one vertex, its last;
        /// an empty path yields nothing and a one-vertex path yields its single vertex once.
        /// </summary>
        private IEnumerable<MapPoint> GetPolylineEnds(Polyline polyline)
        {
            foreach (var path in polyline.Paths)
            {
                if (path.Any())
                {
                    yield return path[0];
                    if (path.Count > 1)
                    {
                        yield return path[path.Count - 1];
                    }
                }
            }
        }

        private IList<KeyValuePair<MapPoint, TedFeature>> GetVerticesFromAllFeatures(
            IEnumerable<TocLayerViewModel> tocLayers,
            Polygon validationArea)
        {
            // Pairs every vertex with its owning feature; the extent test only compares bounding
            // boxes, so it is a coarse prefilter.
            var vertices = tocLayers
                .Select(x => x.TedLayer)
                .Cast<TedFeatureLayer>()
                .SelectMany(x => x.Features)
                .Where(x => !x.IsDeleted && x.Geometry.Extent.Intersects(validationArea.Extent))
                .Select(x => new KeyValuePair<TedFeature, IEnumerable<MapPoint>>(x, ((Polyline)x.Geometry).Paths
                    .SelectMany(y => y)))
                .SelectMany(featureWithVertices => featureWithVertices.Value
                    .Select(vertex => new KeyValuePair<MapPoint, TedFeature>(vertex, featureWithVertices.Key)));

            // The list is materialized so the repeated Where scans for each end run over fixed
            // data instead of re-running this query.
            return new List<KeyValuePair<MapPoint, TedFeature>>(vertices);
        }
    }
}
