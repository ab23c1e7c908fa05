/*
 * Finds snap targets on feature edges, on point features and on text bounding rectangles near the
 * cursor. CalculateSnap gathers the candidate features, and GetCandidatePoints walks them. For
 * each feature, FindCandidatePointsForFeature fills a per-feature point list through the ring or
 * rectangle helpers. It then merges that list into the shared result against a running global
 * minimum distance. The result keeps only the features tied within 0.01 at the smallest distance.
 * The two constructor flags decide whether point features and text features take part.
 */
namespace Welnevel.Ted.Editor.Widgets.Snapping.Calculators
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;

    using ESRI.ArcGIS.Client;
    using ESRI.ArcGIS.Client.Geometry;

    using Welnevel.Ted.Editor.Helpers;
    using Welnevel.Ted.Editor.Managers.Projects;

    public class FeatureSnapCalculator : SnapCalculatorBase
    {
        /// <summary>
        /// When true, single-vertex rings (point features) become snap candidates in
        /// FindCandidatePointsForRing; when false they are ignored.
        /// </summary>
        private readonly bool _includePointLayers;

        /// <summary>
        /// When true, features from TedTextLayer layers are added to the candidates and snapped
        /// against their bounding rectangles.
        /// </summary>
        private readonly bool _includeTextLayers;

        public FeatureSnapCalculator(Map map, IProjectManager projectManager, bool includePointLayers, bool includeTextLayers) : base(map, projectManager)
        {
            _includePointLayers = includePointLayers;
            _includeTextLayers = includeTextLayers;
        }

        /// <summary>
        /// Collects candidate features, then returns the pairs for the features whose closest point
        /// ties the smallest distance found; additionalSnapPoints is not used by this calculator.
        /// </summary>
        protected override IList<SnapPair> CalculateSnap(MapPoint position, Envelope snapEnvelope, IList<TedFeatureLayer> layersForSnap, IEnumerable<MapPoint> additionalSnapPoints)
        {
            IList<TedFeature> candidateFeatures = FindCandidateFeatures(snapEnvelope, layersForSnap);

            return GetCandidatePoints(position, snapEnvelope, candidateFeatures);
        }

        /// <summary>
        /// Appends intersecting text features to the base candidates only when text layers are
        /// enabled; text features come after the base list.
        /// </summary>
        protected override IList<TedFeature> FindCandidateFeatures(Envelope snapEnvelope, IList<TedFeatureLayer> layersForSnap)
        {
            IList<TedFeature> candidateFeatures = base.FindCandidateFeatures(snapEnvelope, layersForSnap);
            IEnumerable<TedTextFeature> candidateTextFeatures = _includeTextLayers ? FindCandidateTextFeatures(snapEnvelope, layersForSnap) : Enumerable.Empty<TedTextFeature>();

            return candidateFeatures.Concat(candidateTextFeatures).ToList();
        }

        /// <summary>
        /// Lazy iterator, so layers are read only when the caller materializes the result, as the
        /// ToList in FindCandidateFeatures does. Cast throws InvalidCastException if a text layer
        /// holds a feature that is not a TedTextFeature.
        /// </summary>
        private IEnumerable<TedTextFeature> FindCandidateTextFeatures(Envelope snapEnvelope, IEnumerable<TedFeatureLayer> layersForSnap)
        {
            List<TedTextLayer> textLayers = layersForSnap.OfType<TedTextLayer>().ToList();

            if (!textLayers.Any())
            {
                yield break;
            }
            
            foreach (TedTextLayer layer in textLayers)
            {
                // Deleted features are skipped, and so are features whose bounding rectangle
                // extent misses the snap envelope.
                IEnumerable<TedTextFeature> candidateFeatures = layer.Features.Cast<TedTextFeature>().Where(x => !x.IsDeleted && snapEnvelope.Intersects(x.BoundingRectangle.Extent));
                
                foreach (TedTextFeature candidateFeature in candidateFeatures)
                {
                    yield return candidateFeature;
                }
            }
        }

        /// <summary>
        /// Threads one running global minimum through every feature, so result ends up holding only
        /// the features tied within 0.01 at the smallest distance; it stays empty when no feature
        /// yields a point.
        /// </summary>
        private IList<SnapPair> GetCandidatePoints(MapPoint position, Envelope snapEnvelope, IEnumerable<TedFeature> candidateFeatures)
        {
            List<SnapPair> result = new List<SnapPair>();
            double? globalMinimalDistance = null;

            foreach (TedFeature feature in candidateFeatures)
            {
                globalMinimalDistance = FindCandidatePointsForFeature(position, snapEnvelope, feature, globalMinimalDistance, result);
            }

            return result;
        }

        /// <summary>
        /// Computes this feature's closest points into intermediateResult, merges them into result
        /// against the global minimum, and returns the new global minimum; a feature with no points
        /// leaves both unchanged.
        /// </summary>
        private double? FindCandidatePointsForFeature(MapPoint position, Envelope snapEnvelope, TedFeature candidateFeature, double? globalMinimalDistance, IList<SnapPair> result)
        {
            TedTextFeature textFeature = candidateFeature as TedTextFeature;
            double? featureMinimalDistance = null;
            List<MapPoint> intermediateResult = new List<MapPoint>();

            if (textFeature != null)
            {
                featureMinimalDistance = FindCandidatePointsForTextBoundingRectangle(position, snapEnvelope, globalMinimalDistance, textFeature.BoundingRectangle, intermediateResult);
            }
            else
            {
                // GetVertices(false) yields one point list per ring or path, and each is scanned
                // with the same running feature minimum.
                IEnumerable<IList<MapPoint>> candidateVertices = candidateFeature.Geometry.GetVertices(false);

                foreach (IList<MapPoint> ring in candidateVertices)
                {
                    featureMinimalDistance = FindCandidatePointsForRing(position, snapEnvelope, globalMinimalDistance, ring, featureMinimalDistance, intermediateResult);    
                }
            }

            if (intermediateResult.Any()) 
            {
                // A feature farther than the global minimum by 0.01 or more is dropped. Example:
                // with global 2.0, a feature at 2.5 returns 2.0 unchanged, while a feature at
                // 2.005 counts as a tie and is kept.
                if (globalMinimalDistance != null && !(featureMinimalDistance - globalMinimalDistance < 0.01))
                {
                    return globalMinimalDistance;
                }

                // A feature closer by more than 0.01 replaces every earlier pair; for example,
                // global 2.0 and feature 1.5 clears result before adding.
                if (globalMinimalDistance != null && globalMinimalDistance - featureMinimalDistance > 0.01)
                {
                    result.Clear();
                }

                result.Add(new SnapPair(candidateFeature, intermediateResult));

                // On a tie the global minimum takes this feature's value. Example: global 2.0 and
                // feature 2.009 leave 2.009, so a later 2.018 also ties.
                globalMinimalDistance = featureMinimalDistance;
            }
            
            return globalMinimalDistance;
        }

        /// <summary>
        /// Scans one ring or path, adds its closest points to intermediateResult and returns the
        /// updated feature minimum; distances are in map units, and 0.01 is the tie tolerance
        /// throughout.
        /// </summary>
        private double? FindCandidatePointsForRing(MapPoint position, Envelope snapEnvelope, double? globalMinimalDistance, IList<MapPoint> ring, double? featureMinimalDistance, List<MapPoint> intermediateResult)
        {
            // A one-point ring is a point feature: it is used only when point layers are enabled
            // and is never projected onto.
            if (ring.Count() == 1)
            {
                // in case of points as features
                if (_includePointLayers)
                {
                    double dist = GeometryUtils.CalculateVertexDistance(position.X, position.Y, ring[0].X, ring[0].Y);

                    // The point is discarded when it lies more than 0.01 beyond the global minimum
                    // or the feature minimum.
                    if (globalMinimalDistance != null && dist - globalMinimalDistance > 0.01)
                    {
                        return featureMinimalDistance;
                    }
                    
                    if (featureMinimalDistance != null && dist - featureMinimalDistance > 0.01)
                    {
                        return featureMinimalDistance;
                    }

                    intermediateResult.Add(ring[0]);
                    featureMinimalDistance = dist;
                }

                return featureMinimalDistance;
            }

            // The cursor as a WPF Point, so vector arithmetic can move it onto the segment's line.
            Point cursorPoint = new Point(position.X, position.Y);

            for (int i = 0; i < ring.Count - 1; i++)
            {
                MapPoint start = ring[i];
                MapPoint end = ring[i + 1];
                // A segment whose ends are within 0.01 on both axes has no usable line equation,
                // so its distance is taken to the start point instead.
                bool pointsAreTheSame = ArePointsOnSamePosition(start, end);
                Tuple<double, double, double> lineCoeficients = GeometryUtils.GetLineEquationCoeficients(start.X, start.Y, end.X, end.Y);

                // A + B - C < 0
                // line from point A to B
                double distanceFromPointToLine = pointsAreTheSame ? 
                    GeometryUtils.CalculateVertexDistance(position.X, position.Y, start.X, start.Y) :
                    GeometryUtils.CalculateVertexToLineDistance(position.X, position.Y, lineCoeficients);

                // The distance to the infinite line is never more than the distance to any point
                // on the segment, so a segment whose line is already too far is skipped before
                // projecting.
                if (globalMinimalDistance != null && distanceFromPointToLine - globalMinimalDistance > 0.01)
                {
                    continue;
                }

                if (featureMinimalDistance != null && distanceFromPointToLine - featureMinimalDistance > 0.01)
                {
                    continue;
                }

                // A degenerate segment adds each of its two ends once and sets the feature minimum
                // without clearing earlier points.
                if (pointsAreTheSame)
                {
                    if (!intermediateResult.Contains(start))
                    {
                        intermediateResult.Add(start);
                    }

                    if (!intermediateResult.Contains(end))
                    {
                        intermediateResult.Add(end);
                    }

                    featureMinimalDistance = distanceFromPointToLine;
                    continue;
                }

                // Moves the cursor by the perpendicular distance along the normalized vector from
                // GetLineVector to reach the projected point. The sign of A*x + B*y - C gives the
                // side of the line the cursor is on, which chooses between adding and subtracting.
                Vector normalizedFlippedLineVector = GeometryUtils.GetLineVector(start.X, start.Y, end.X, end.Y);
                normalizedFlippedLineVector.Normalize();
                Vector stretchedLineVector = normalizedFlippedLineVector * distanceFromPointToLine;

                Point intersectionPoint = (cursorPoint.X * lineCoeficients.Item1 + cursorPoint.Y * lineCoeficients.Item2 - lineCoeficients.Item3) < 0 ?
                    Point.Add(cursorPoint, stretchedLineVector) :
                    Point.Subtract(cursorPoint, stretchedLineVector);

                MapPoint snappedPoint = new MapPoint(intersectionPoint.X, intersectionPoint.Y);
                MapPoint snappedVertex;
                double snappedPointDist;

                // IsPointOnLineSegment tests the projection against the box spanned by the
                // endpoints; if it falls outside, the nearer endpoint is used instead.
                if (IsPointOnLineSegment(snappedPoint, start, end))
                {
                    snappedVertex = snappedPoint;
                    snappedPointDist = distanceFromPointToLine;

                    // Endpoint attraction is measured in screen units. A projection within 10 of
                    // an endpoint, and no farther from it than from the other end, snaps to that
                    // endpoint, with the distance recomputed to the cursor in map units. Example:
                    // 4 from start and 60 from end snaps to start.
                    Point startScreen = this.Map.MapToScreen(start);
                    Point endScreen = this.Map.MapToScreen(end);
                    Point snappedVtxScreen = this.Map.MapToScreen(snappedPoint);

                    double distanceFromStartToSnappedEnd = GeometryUtils.CalculateVertexDistance(startScreen, snappedVtxScreen);
                    double distanceFromEndToSnappedEnd = GeometryUtils.CalculateVertexDistance(endScreen, snappedVtxScreen);

                    if (distanceFromStartToSnappedEnd - 10 < 0.01 && distanceFromStartToSnappedEnd - distanceFromEndToSnappedEnd < 0.01)
                    {
                        snappedVertex = start;
                        snappedPointDist = GeometryUtils.CalculateVertexDistance(start.X, start.Y, position.X, position.Y);
                    }
                    else if (distanceFromEndToSnappedEnd - 10 < 0.01 && distanceFromEndToSnappedEnd - distanceFromStartToSnappedEnd < 0.01)
                    {
                        snappedVertex = end;
                        snappedPointDist = GeometryUtils.CalculateVertexDistance(end.X, end.Y, position.X, position.Y);
                    }
                } 
                else
                {
                    double distanceFromStartToPoint = GeometryUtils.CalculateVertexDistance(start.X, start.Y, position.X, position.Y);
                    double distanceFromEndToPoint = GeometryUtils.CalculateVertexDistance(end.X, end.Y, position.X, position.Y);

                    snappedVertex = distanceFromStartToPoint < distanceFromEndToPoint ? start : end;
                    snappedPointDist = distanceFromStartToPoint < distanceFromEndToPoint ? distanceFromStartToPoint : distanceFromEndToPoint;
                }

                // A point is kept only if it lies inside the snap envelope and is not more than
                // 0.01 above the feature minimum. A point closer by more than 0.01 clears the
                // earlier ones, so tied points accumulate.
                if (featureMinimalDistance == null || snappedPointDist - featureMinimalDistance.Value < 0.01)
                {
                    if (snapEnvelope.Intersects(snappedVertex.Extent))
                    {
                        if (featureMinimalDistance != null && featureMinimalDistance - snappedPointDist > 0.01)
                        {
                            intermediateResult.Clear();
                        }

                        intermediateResult.Add(snappedVertex);
                        featureMinimalDistance = snappedPointDist;
                    }
                }
            }

            return featureMinimalDistance;
        }

        /// <summary>
        /// Snaps to a text feature's bounding rectangle using only its first ring; returns null
        /// when no edge point falls inside the snap envelope.
        /// </summary>
        private double? FindCandidatePointsForTextBoundingRectangle(MapPoint position, Envelope snapEnvelope, double? globalMinimalDistance, Polygon boundingRectangle, List<MapPoint> intermediateResult)
        {
            // A cursor inside the rectangle snaps to itself at distance 0, which beats or ties
            // every other feature's distance.
            if (boundingRectangle.IsVertexInside(position))
            {
                intermediateResult.Add(position);
                
                return 0;
            }

            double? featureMinimalDistance = null;
            Point cursorPoint = new Point(position.X, position.Y);
            PointCollection candidateRing = boundingRectangle.Rings[0];

            // Uses the same projection and tie rules as FindCandidatePointsForRing, but without
            // degenerate-edge handling or screen-space endpoint attraction.
            for (int i = 0; i < candidateRing.Count - 1; i++)
            {
                MapPoint start = candidateRing[i];
                MapPoint end = candidateRing[i + 1];
                Tuple<double, double, double> lineCoeficients = GeometryUtils.GetLineEquationCoeficients(start.X, start.Y, end.X, end.Y);
                double distanceFromPointToLine = GeometryUtils.CalculateVertexToLineDistance(position.X, position.Y, lineCoeficients);

                if (globalMinimalDistance != null && distanceFromPointToLine - globalMinimalDistance > 0.01)
                {
                    continue;
                }

                if (featureMinimalDistance != null && distanceFromPointToLine - featureMinimalDistance > 0.01)
                {
                    continue;
                }

                Vector normalizedFlippedLineVector = GeometryUtils.GetLineVector(start.X, start.Y, end.X, end.Y);
                normalizedFlippedLineVector.Normalize();
                Vector stretchedLineVector = normalizedFlippedLineVector * distanceFromPointToLine;

                Point intersectionPoint = (cursorPoint.X * lineCoeficients.Item1 + cursorPoint.Y * lineCoeficients.Item2 - lineCoeficients.Item3 < 0) ?
                    Point.Add(cursorPoint, stretchedLineVector) :
                    Point.Subtract(cursorPoint, stretchedLineVector);

                MapPoint snappedPoint = new MapPoint(intersectionPoint.X, intersectionPoint.Y);
                MapPoint snappedVertex;
                double snappedPointDist;

                // check if intersection of line and perpendicular is inside rectangle boundaries. If yes - add it, otherwise find the closest edge point
                if (new Envelope(start, end).Intersects(snappedPoint.Extent))
                {
                    snappedVertex = snappedPoint;
                    snappedPointDist = distanceFromPointToLine;
                }
                else
                {
                    double distanceFromStartToPoint = GeometryUtils.CalculateVertexDistance(start.X, start.Y, position.X, position.Y);
                    double distanceFromEndToPoint = GeometryUtils.CalculateVertexDistance(end.X, end.Y, position.X, position.Y);

                    snappedVertex = distanceFromStartToPoint < distanceFromEndToPoint ? start : end;
                    snappedPointDist = distanceFromStartToPoint < distanceFromEndToPoint ? distanceFromStartToPoint : distanceFromEndToPoint;
                }    

                if (featureMinimalDistance == null || snappedPointDist - featureMinimalDistance.Value < 0.01)
                {
                    if (snapEnvelope.Intersects(snappedVertex.Extent))
                    {
                        if (featureMinimalDistance != null && featureMinimalDistance - snappedPointDist > 0.01)
                        {
                            intermediateResult.Clear();
                        }

                        intermediateResult.Add(snappedVertex);
                        featureMinimalDistance = snappedPointDist;
                    }
                }
            }

            return featureMinimalDistance;
        }

        /// <summary>
        /// A bounding-box test only; callers pass a point already projected onto the segment's
        /// line.
        /// </summary>
        private static bool IsPointOnLineSegment(MapPoint point, MapPoint start, MapPoint end)
        {
            Envelope lineEnvelope = new Envelope(start, end);
            return lineEnvelope.Intersects(point.Extent);
        }

        /// <summary>
        /// Both coordinates must differ by less than 0.01 map units.
        /// </summary>
        private static bool ArePointsOnSamePosition(MapPoint a, MapPoint b)
        {
            return Math.Abs(a.X - b.X) < 0.01 && Math.Abs(a.Y - b.Y) < 0.01;
        }
    }
}
