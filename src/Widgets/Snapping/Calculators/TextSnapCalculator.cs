/*
 * Finds where the cursor should snap to text features by measuring its distance to the bounding
 * rectangles of text features near the cursor. CalculateSnap collects non-deleted features of text
 * layers whose rectangles touch the snap envelope, then walks them in order, carrying the best
 * distance found so far from one feature to the next. Per feature, a point inside the rectangle
 * snaps to the cursor itself; otherwise each edge yields either a point on the edge or its nearer
 * corner. Features and points whose distances lie within 0.01 of the best are kept together as
 * ties, and a clearly closer one discards the earlier results.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ESRI.ArcGIS.Client;
using ESRI.ArcGIS.Client.Geometry;
using Welnevel.Ted.Editor.Helpers;
using Welnevel.Ted.Editor.Managers.Projects;

namespace Welnevel.Ted.Editor.Widgets.Snapping.Calculators
{
    public class TextSnapCalculator : SnapCalculatorBase
    {
        public TextSnapCalculator(Map map, IProjectManager projectManager) : base(map, projectManager)
        {
        }

        /// <summary>
        /// Returns one SnapPair per tied closest text feature, each holding that feature's tied
        /// closest points; an empty list means nothing snappable lies in the envelope.
        /// </summary>
        protected override IList<SnapPair> CalculateSnap(MapPoint position, Envelope snapEnvelope,
            IList<TedFeatureLayer> layersForSnap, IEnumerable<MapPoint> additionalSnapPoints)
        {
            var candidateFeatures = FindCandidateFeatures(snapEnvelope, layersForSnap).Cast<TedTextFeature>().ToList();

            var candidatePoints = GetCandidatePoints(position, snapEnvelope, candidateFeatures);

            return candidatePoints;
        }

        /// <summary>
        /// Only layers that are TedTextLayer take part, so mixed layer lists are filtered rather
        /// than rejected.
        /// </summary>
        protected override IList<TedFeature> FindCandidateFeatures(Envelope snapEnvelope,
            IList<TedFeatureLayer> layersForSnap)
        {
            var textLayersForSnap = layersForSnap.OfType<TedTextLayer>().ToList();

            if (!textLayersForSnap.Any())
            {
                return Enumerable.Empty<TedFeature>().ToList();
            }

            var candidateFeatures = new List<TedFeature>();

            foreach (var textLayer in textLayersForSnap)
            {
                // The cheap test against the rectangle's extent keeps the later per-edge distance
                // work to features that can touch the snap envelope.
                var layerCandidateFeatures = textLayer.Features.Cast<TedTextFeature>()
                    .Where(x => !x.IsDeleted && snapEnvelope.Intersects(x.BoundingRectangle.Extent));

                candidateFeatures.AddRange(layerCandidateFeatures);
            }

            return candidateFeatures;
        }

        /// <summary>
        /// The best distance is threaded through every call, so the order of features only decides
        /// which tied feature sets the reference distance, not which features survive.
        /// </summary>
        private IList<SnapPair> GetCandidatePoints(MapPoint position, Envelope snapEnvelope,
            IEnumerable<TedTextFeature> candidateFeatures)
        {
            var result = new List<SnapPair>();

            double? globalMinimalDistance = null;

            foreach (var candidateFeature in candidateFeatures)
            {
                globalMinimalDistance = FindCandidatePointsForTextFeature(position, snapEnvelope, candidateFeature,
                    globalMinimalDistance, result);
            }

            return result;
        }

        /// <summary>
        /// Returns the updated best distance and edits the shared result list in place.
        /// </summary>
        private double? FindCandidatePointsForTextFeature(MapPoint position, Envelope snapEnvelope,
            TedTextFeature candidateFeature, double? globalMinimalDistance, IList<SnapPair> result)
        {
            var intermediateResult = new List<MapPoint>();

            // Passing the current best lets the rectangle search skip edges already too far away,
            // which can leave intermediateResult empty so the feature is ignored.
            var minimalDistance = FindCandidatePointsForBoundingRectangle(position, snapEnvelope, globalMinimalDistance,
                candidateFeature.BoundingRectangle, intermediateResult);

            if (intermediateResult.Any())
            {
                // we tolerate ~ 1 centimeter - rounding tolerances
                if (globalMinimalDistance != null && !(minimalDistance - globalMinimalDistance < .01))
                {
                    // This feature's best point is 0.01 or more farther than the best so far, so
                    // it adds nothing.
                    return globalMinimalDistance;
                }

                // A clear improvement of more than 0.01 makes all earlier pairs losers; a smaller
                // difference counts as a tie and they stay.
                if (globalMinimalDistance != null && globalMinimalDistance - minimalDistance > .01)
                {
                    result.Clear();
                }

                result.Add(new SnapPair(candidateFeature, intermediateResult));

                // Ties also move the reference to the newer distance, so with global 5.000 and a
                // new 4.995 both pairs stay and later comparisons use 4.995.
                globalMinimalDistance = minimalDistance;
            }

            return globalMinimalDistance;
        }

        /// <summary>
        /// Fills intermediateResult with the rectangle's closest points inside the snap envelope
        /// and returns their distance, or null when none qualified.
        /// </summary>
        private double? FindCandidatePointsForBoundingRectangle(MapPoint position, Envelope snapEnvelope,
            double? globalMinimalDistance, Polygon boundingRectangle, List<MapPoint> intermediateResult)
        {
            // A cursor inside the rectangle snaps to itself at distance 0, and no edges are
            // examined.
            if (EsriUtils.IsVertexInside(boundingRectangle, position))
            {
                intermediateResult.Add(position);

                return 0;
            }

            double? localMinimalDistance = null;

            var cursorPosition = new Point(position.X, position.Y);

            // Only the first ring is used, and each consecutive pair of its points is treated as
            // one edge.
            var ringPoints = boundingRectangle.Rings[0];

            for (var i = 0; i < ringPoints.Count - 1; i++)
            {
                var point1 = ringPoints[i];
                var point2 = ringPoints[i + 1];

                var lineCoeficients = GeometryUtils.GetLineEquationCoeficients(point1.X, point1.Y, point2.X, point2.Y);

                var distance = GeometryUtils.CalculateVertexToLineDistance(position.X, position.Y, lineCoeficients);

                // Distance here is to the edge's infinite line, which is never more than the true
                // distance to the edge, so skipping on it cannot drop a closer point.
                if (globalMinimalDistance != null && distance - globalMinimalDistance > .01)
                {
                    continue;
                }

                if (localMinimalDistance != null && distance - localMinimalDistance > .01)
                {
                    continue;
                }

                // The unit vector scaled by the line distance is the offset applied to the cursor
                // to get the candidate point on this edge's line.
                var outwardLineVector = GeometryUtils.GetLineVector(point1.X, point1.Y, point2.X, point2.Y);
                outwardLineVector.Normalize();

                var distanceVector = (outwardLineVector * distance);

                // The sign of a·x + b·y − c tells which side of the line the cursor lies on and
                // therefore whether the offset is added or subtracted.
                var snapPoint = cursorPosition.X * lineCoeficients.Item1 + cursorPosition.Y * lineCoeficients.Item2 - lineCoeficients.Item3 < 0
                    ? Point.Add(cursorPosition, distanceVector)
                    : Point.Subtract(cursorPosition, distanceVector);

                var point = new MapPoint(snapPoint.X, snapPoint.Y);

                MapPoint vertexToAdd;
                double resolvedDistance;

                // A point outside the box spanned by the edge's two ends lies beyond the edge, so
                // the nearer corner is used instead.
                if (new Envelope(point1, point2).Intersects(point.Extent))
                {
                    vertexToAdd = point;
                    resolvedDistance = distance;
                }
                else
                {
                    // For a cursor at (13,4) and an edge from (0,0) to (10,0), the corner
                    // distances are about 13.6 and 5, so (10,0) is chosen with distance 5.
                    var distance1 = GeometryUtils.CalculateVertexDistance(point1.X, point1.Y, position.X, position.Y);
                    var distance2 = GeometryUtils.CalculateVertexDistance(point2.X, point2.Y, position.X, position.Y);

                    vertexToAdd = distance1 < distance2 ? point1 : point2;
                    resolvedDistance = distance1 < distance2 ? distance1 : distance2;
                }

                // The resolved distance can exceed the line distance that passed the earlier
                // filters, so it is checked again against the local best.
                if (localMinimalDistance != null && resolvedDistance - localMinimalDistance < .01 || localMinimalDistance == null)
                {
                    // A point outside the snap envelope is never reported, even when it is the
                    // closest one.
                    if (snapEnvelope.Intersects(vertexToAdd.Extent))
                    {
                        if (localMinimalDistance != null && localMinimalDistance - resolvedDistance > .01)
                        {
                            intermediateResult.Clear();
                        }

                        intermediateResult.Add(vertexToAdd);

                        localMinimalDistance = resolvedDistance;
                    }
                }
            }

            // Null here tells the caller that the rectangle offered no usable point.
            return localMinimalDistance;
        }
    }
}
