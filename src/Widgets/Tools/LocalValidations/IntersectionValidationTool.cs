/*
 * Reports, for each non-deleted polyline feature near the validation area, the points where its
 * segments cross segments of other such features. CheckIntersections builds per-layer lists of
 * features whose extent meets the area's extent, plus a flattened pool of all of them. It then
 * walks every segment of each feature, skipping segments whose bounding box misses the area's
 * extent. GetSegmentIntersections compares one segment against the other features in the pool,
 * only points inside the area polygon are kept, and each feature with at least one such point is
 * yielded with its layer and those points.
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
    public class IntersectionValidationTool : LocalValidationBase
    {
        public IntersectionValidationTool(
            IProjectManager projectManager,
            IMapControl mapControl,
            IGeometryService geometryService,
            Func<IMessageBoxService> messageBoxServiceFactory)
            : base(
                projectManager,
                mapControl,
                geometryService,
                messageBoxServiceFactory,
                Messages.LocalValidationName_Intersection,
                RibbonPosition.LocalValidations,
                15,
                ApplicationIcons.IntersectionToolIcon)
        {
        }

        protected override IEnumerable<Tuple<TocLayerViewModel, TedFeature, IList<MapPoint>>> Validate(IList<TocLayerViewModel> tocLayers, Polygon validationArea)
        {
            return CheckIntersections(tocLayers, validationArea);
        }

        private IEnumerable<Tuple<TocLayerViewModel, TedFeature, IList<MapPoint>>> CheckIntersections(
            IList<TocLayerViewModel> tocLayers,
            Polygon validationArea)
        {
            // The lists are materialized so features are filtered once and the loops below and the
            // pool see the same lists; any layer that is not a TedFeatureLayer throws
            // InvalidCastException on the cast.
            var layersWithFeatures = tocLayers.Select(tocLayer =>
                    new KeyValuePair<TocLayerViewModel, IList<TedFeature>>(tocLayer, ((TedFeatureLayer)tocLayer.TedLayer)
                        .Features.Where(x => !x.IsDeleted && x.Geometry.Extent.Intersects(validationArea.Extent)).ToList()))
                .ToList();

            // Every feature in the pool is checked against every other, so a crossing between two
            // features is found from both sides and reported for each of them.
            var validatableFeatures = layersWithFeatures.SelectMany(x => x.Value).ToList();

            foreach (var tocLayerWithFeatures in layersWithFeatures)
            {
                foreach (var feature in tocLayerWithFeatures.Value)
                {
                    var intersections = new List<MapPoint>();
                    foreach (var featurePath in ((Polyline)feature.Geometry).Paths)
                    {
                        // Segments are consecutive vertex pairs; a path with fewer than two
                        // vertices has none, since Count - 1 is then 0 or -1.
                        for (int i = 0; i < featurePath.Count - 1; i++)
                        {
                            var pathExtent = new Envelope(featurePath[i], featurePath[i + 1]);
                            if (!pathExtent.Intersects(validationArea.Extent))
                                continue;

                            foreach (var intersection in
                                GetSegmentIntersections(featurePath[i], featurePath[i + 1], feature,
                                    validatableFeatures))
                            {
                                // The envelope tests above are only bounding-box checks, so this
                                // exact polygon test decides what is reported.
                                if (EsriUtils.IsVertexInside(validationArea, intersection))
                                {
                                    intersections.Add(intersection);
                                }
                            }
                        }
                    }

                    if (intersections.Any())
                    {
                        yield return new Tuple<TocLayerViewModel, TedFeature, IList<MapPoint>>(
                            tocLayerWithFeatures.Key, 
                            feature, 
                            intersections);
                    }
                }
            }
        }

        /// <summary>
        /// This iterator yields the points where the given segment crosses segments of other
        /// features; the reference feature is skipped, so a feature never reports crossings with
        /// itself.
        /// </summary>
        private IEnumerable<MapPoint> GetSegmentIntersections(
            MapPoint segmentStart,
            MapPoint segmentEnd,
            TedFeature referenceFeature,
            IList<TedFeature> featuresInValidation)
        {
            var segmentEnvelope = new Envelope(segmentStart, segmentEnd);
            var referenceSegment = new Tuple<MapPoint, MapPoint>(segmentStart, segmentEnd);
            foreach (var feature in featuresInValidation
                .Where(x => segmentEnvelope.Intersects(x.Geometry.Extent)))
            {
                if (!feature.Equals(referenceFeature))
                {
                    var polyline = (Polyline)feature.Geometry;
                    foreach (var path in polyline.Paths)
                    {
                        for (int i = 0; i < path.Count - 1; i++)
                        {
                            var naportniPoint1 = path[i];
                            var naportniPoint2 = path[i + 1];

                            // This cheap bounding-box rejection runs before the exact segment
                            // intersection.
                            if (!new Envelope(naportniPoint1, naportniPoint2).Intersects(segmentEnvelope))
                                continue;

                            var intersection = EsriUtils.GetLineSegmentsIntersection(referenceSegment, new Tuple<MapPoint, MapPoint>(naportniPoint1, naportniPoint2));

                            // A null result is treated as no crossing.
                            if (intersection != null)
                            {
                                // Points within 0.01 in both X and Y of either end of the
                                // reference segment are dropped, so lines meeting at its vertices
                                // are not reported. For segment (0,0)-(10,0), a crossing at (10,0)
                                // is skipped, while one at (5,0) is kept even if the other segment
                                // merely ends there, since the other segment's ends are not
                                // checked.
                                if (Math.Abs(intersection.X - segmentStart.X) > 0.01
                                    || Math.Abs(intersection.Y - segmentStart.Y) > 0.01)
                                {
                                    if (Math.Abs(intersection.X - segmentEnd.X) > 0.01
                                    || Math.Abs(intersection.Y - segmentEnd.Y) > 0.01)
                                    {
                                        yield return intersection;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
