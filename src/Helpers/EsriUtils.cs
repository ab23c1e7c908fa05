namespace Welnevel.Ted.Editor.Helpers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;

    using ESRI.ArcGIS.Client.Geometry;
    using ESRI.ArcGIS.Client;

    using Welnevel.Ted.Editor.Managers.Projects;

    /// <summary>
    /// A class to be used when esri maps are present
    /// </summary>
    public static class EsriUtils
    {
        /// <summary>
        /// Gets the vertices in geometry.
        /// </summary>
        /// <param name="geometry">Geometry.</param>
        /// <param name="excludeLastPolygonVertex">if set to <c>true</c> last vertex of polygon will be excluded.</param>
        /// <returns>Vertices of geometry.</returns>
        /// <exception cref="System.ArgumentOutOfRangeException">Unsupported geometry type.</exception>
        public static IList<IList<MapPoint>> GetVertices(this Geometry geometry, bool excludeLastPolygonVertex = true)
        {
            MapPoint mapPoint = geometry as MapPoint;
            if (mapPoint != null)
            {
                return new[] { new MapPoint[] { mapPoint } };
            }

            Polyline polyline = geometry as Polyline;
            if (polyline != null)
            {
                return polyline.Paths.Select<PointCollection, IList<MapPoint>>(path => new List<MapPoint>(path)).ToList();
            }

            Polygon polygon = geometry as Polygon;
            if (polygon != null)
            {
                if (excludeLastPolygonVertex)
                {
                    // The last ring point is removed by value. Except also drops every other point
                    // equal to it and any duplicate points, so this is not strictly "drop the
                    // final element".
                    return
                        polygon.Rings.Select<PointCollection, IList<MapPoint>>(ring => new List<MapPoint>(ring.Except(new[] { ring.Last() }))).ToList();
                }
                
                return polygon.Rings.Select<PointCollection, IList<MapPoint>>(ring => new List<MapPoint>(ring)).ToList();
            }

            throw new ArgumentOutOfRangeException(
                "geometry",
                string.Format("Unsupported geometry type: {0}", geometry));
        }

        /// <summary>
        /// Determines whether given geometry contains given vertex.
        /// </summary>
        /// <param name="geometry">Geometry.</param>
        /// <param name="vertex">Vertex.</param>
        /// <returns>True if given geometry contains given geometry, false otherwise.</returns>
        public static bool ContainsVertex(this Geometry geometry, MapPoint vertex)
        {
            // Uses the default exclusion of the closing polygon vertex, which is still matched
            // through the equal first vertex.
            return GetVertices(geometry).Any(points => points.Contains(vertex));
        }

        /// <summary>
        /// Gets the two surrounding vertices of a given vertex in a geometry.
        /// </summary>
        /// <param name="geometry">Given geometry.</param>
        /// <param name="point">Given vertex.</param>
        /// <returns>Two vertices surrounding given vertex.</returns>
        public static Tuple<MapPoint, MapPoint> GetSurroundingVertices(this Geometry geometry, MapPoint point)
        {
            PointCollection path = geometry.GetPath(point);
            if (path == null)
            {
                return new Tuple<MapPoint, MapPoint>(null, null);
            }

            // IndexOf finds the first match, so for a closed ring a vertex equal to the closing
            // point always resolves to index 0.
            int pointIndex = path.IndexOf(point);

            // For a closed polygon ring, the first and last points coincide. Their neighbours are
            // therefore the second-to-last and second points, not null.
            if (pointIndex == 0 || pointIndex == path.Count - 1)
            {
                // For polygon surrounding vertices for first/last vertex are second to last/second point.
                if (geometry is Polygon)
                {
                    return new Tuple<MapPoint, MapPoint>(path[path.Count - 2], path[1]);
                }
            }

            if (pointIndex == 0)
            {
                return new Tuple<MapPoint, MapPoint>(null, path[1]);
            }

            if (pointIndex == path.Count - 1)
            {
                return new Tuple<MapPoint, MapPoint>(path[pointIndex - 1], null);
            }
            
            return new Tuple<MapPoint, MapPoint>(path[pointIndex - 1], path[pointIndex + 1]);
        }

        /// <summary>
        /// Gets the point collection containing the published point.
        /// </summary>
        /// <param name="geometry">Given geometry.</param>
        /// <param name="vertex">Given vertex.</param>
        /// <returns>Point collection contraining vertex.</returns>
        /// <exception cref="System.ArgumentOutOfRangeException">Unsupported geometry type.</exception>
        public static PointCollection GetPath(this Geometry geometry, MapPoint vertex)
        {
            Polyline polyline = geometry as Polyline;
            if (polyline != null)
            {
                // Returns the first path holding the vertex, or null when none does. Callers such
                // as GetSurroundingVertices rely on that null.
                return polyline.Paths.FirstOrDefault(x => x.Contains(vertex));
            }

            Polygon polygon = geometry as Polygon;
            if (polygon != null)
            {
                return polygon.Rings.FirstOrDefault(x => x.Contains(vertex));
            }

            throw new ArgumentOutOfRangeException(
                "geometry", 
                string.Format("Unsupported geometry type: {0}!", geometry));
        }
        
        /// <summary>
        /// Gets the path segment.
        /// </summary>
        /// <param name="geometry">Geometry.</param>
        /// <param name="point">Point.</param>
        /// <returns>Segment in geometry on which point lies.</returns>
        public static Tuple<MapPoint, MapPoint> GetPathSegment(this Geometry geometry, MapPoint point)
        {
            // The last polygon vertex is kept so that the closing segment of each ring is tested
            // too.
            foreach (IList<MapPoint> pointCollection in geometry.GetVertices(false))
            {
                for (int i = 0; i < pointCollection.Count - 1; i++)
                {
                    MapPoint p1 = pointCollection[i];
                    MapPoint p2 = pointCollection[i + 1];

                    var lineEquation = GeometryUtils.GetLineEquationCoeficients(p1.X, p1.Y, p2.X, p2.Y);
                    // Tests the point against the line equation with a 0.01 tolerance in the scale
                    // of the coefficients. The envelope test then limits it to the segment's
                    // bounding box. The first matching segment wins.
                    if (Math.Abs((point.X * lineEquation.Item1) + (point.Y * lineEquation.Item2) - lineEquation.Item3) < 0.01 && 
                        new Envelope(p1, p2).Intersects(point.Extent))
                    {
                        return new Tuple<MapPoint, MapPoint>(p1, p2);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the extent covering all given geometries.
        /// </summary>
        /// <param name="features">Features.</param>
        /// <returns>Extent covering all given features.</returns>
        public static Envelope GetExtent(this IList<Graphic> features)
        {
            return (from feature in features select feature.Geometry).ToList().GetExtent();
        }

        /// <summary>
        /// Gets the extent covering all given geometries.
        /// </summary>
        /// <param name="geometries">Geometries.</param>
        /// <returns>Extent covering all given geometries.</returns>
        public static Envelope GetExtent(this IList<Geometry> geometries)
        {
            // The loops below dereference each Extent, so null geometries in the list will throw.
            // Only a null or empty list is rejected here.
            if (geometries == null || !geometries.Any())
            {
                throw new ArgumentOutOfRangeException("geometries", "Geometries cannot be null or empty!");
            }
            
            var xMin = geometries.Min(x => x.Extent.XMin);
            var yMin = geometries.Min(x => x.Extent.YMin);
            var xMax = geometries.Max(x => x.Extent.XMax);
            var yMax = geometries.Max(x => x.Extent.YMax);
            return new Envelope(xMin, yMin, xMax, yMax);
        }

        /// <summary>
        /// Gets the resolution from scale.
        /// </summary>
        /// <param name="scale">The scale.</param>
        /// <returns>Resolution based on the given scale.</returns>
        public static double GetResolutionFromScale(double scale)
        {
            int density = Utils.GetDpiX();

            // 39.3700787 is inches per metre, so map units per pixel equals scale / (inches per
            // metre × DPI), assuming metre units. Example: scale 1000 at 96 DPI gives about
            // 0.2646.
            return scale / (39.3700787 * density);
        }

        /// <summary>
        /// Gets the scale from resolution.
        /// </summary>
        /// <param name="resolution">The resolution.</param>
        /// <returns>Scale based on the given resolution.</returns>
        public static double GetScaleFromResolution(double resolution)
        {
            int density = Utils.GetDpiX();

            // The inverse of GetResolutionFromScale, using the same inches-per-metre factor and
            // horizontal DPI.
            return resolution * 39.3700787 * density;
        }

        /// <summary>
        /// Gets the feature with given global identifierj from feature layer.
        /// </summary>
        /// <param name="featureLayer">Feature layer.</param>
        /// <param name="globalId">Feature global identifier.</param>
        /// <returns>Feature with given global identifierj or null if it was not found.</returns>
        public static TedFeature GetFeatureByGlobalId(this TedFeatureLayer featureLayer, Guid globalId)
        {
            // A layer that failed or has not loaded has no usable features or layer info, so null
            // is returned instead of searching.
            if (featureLayer.InitializationFailed || !featureLayer.IsLoaded)
            {
                return null;
            }
            
            string globalIdFieldName = featureLayer.LayerInfo.GlobalIdField;
            // SingleOrDefault throws if two features share the GUID. A value that is not a GUID
            // string makes the Guid constructor throw. A null attribute value throws on ToString.
            var feature = featureLayer.Features.SingleOrDefault(x => x.Attributes.ContainsKey(globalIdFieldName) && new Guid(x.Attributes[globalIdFieldName].ToString()) == globalId);
            return feature;
        }

        /// <summary>
        /// Creates the circle polygon.
        /// </summary>
        /// <param name="center">The center.</param>
        /// <param name="radius">The radius.</param>
        /// <param name="pointsCount">The points count.</param>
        /// <returns>Circle polygon.</returns>
        public static Polygon CreateCircle(MapPoint center, double radius, int pointsCount = 360)
        {
            return new Polygon()
                {
                    Rings =
                        {
                            GetCircle(center, radius, pointsCount)
                        }
                };
        }

        /// <summary>
        /// Creates the circle polyline.
        /// </summary>
        /// <param name="center">The center.</param>
        /// <param name="radius">The radius.</param>
        /// <param name="pointsCount">The points count.</param>
        /// <returns>Circle polyline.</returns>
        public static Polyline CreateCircleAsPolyline(MapPoint center, double radius, int pointsCount = 360)
        {
            return new Polyline()
            {
                Paths =
                    {
                        GetCircle(center, radius, pointsCount)
                    }
            };
        }

        /// <summary>
        /// Creates an arc.
        /// </summary>
        /// <param name="start">The start.</param>
        /// <param name="end">The end.</param>
        /// <param name="height">The height.</param>
        /// <returns>Polyline representing arc.</returns>
        public static Polyline CreateArc(MapPoint start, MapPoint end, MapPoint height)
        {
            Vector initialVector = new Vector(end.X - start.X, end.Y - start.Y);
            Vector heightVector = new Vector(height.X - start.X, height.Y - start.Y);
            double arcAngle = Vector.AngleBetween(initialVector, heightVector);

            // A start-to-end and start-to-height angle near zero means the three points are
            // collinear, with no finite circumscribed circle, so no arc is built.
            if (Math.Abs(arcAngle) < 0.01)
            {
                return null;
            }

            Point circleCenter = GeometryUtils.GetCircumscribedCircleCenter(
                new Point(start.X, start.Y),
                new Point(end.X, end.Y),
                new Point(height.X, height.Y));
            double circleRadius = GeometryUtils.CalculateVertexDistance(circleCenter, new Point(start.X, start.Y));

            Vector circleStartVector = new Vector(start.X - circleCenter.X, start.Y - circleCenter.Y);
            Vector circleEndVector = new Vector(end.X - circleCenter.X, end.Y - circleCenter.Y);
            Vector circleHeightVector = new Vector(height.X - circleCenter.X, height.Y - circleCenter.Y);

            double angleWithXaxis = GeometryUtils.GetAngleWithXaxis(circleStartVector);
            double circleArcAngle = Vector.AngleBetween(circleStartVector, circleEndVector);
            double circleHeightAngle = Vector.AngleBetween(circleStartVector, circleHeightVector);

            angleWithXaxis = GeometryUtils.DegreeToRadian(angleWithXaxis);
            circleArcAngle = GeometryUtils.DegreeToRadian(circleArcAngle);
            circleHeightAngle = GeometryUtils.DegreeToRadian(circleHeightAngle);

            // AngleBetween returns the short signed angle in the range (-180, 180]. The arc must
            // sweep in the opposite direction to the chord-to-height angle so that it passes
            // through the height point. When both angles have the same sign, the long way round is
            // taken instead.
            if (arcAngle > 0 && circleArcAngle > 0)
            {
                circleArcAngle -= 2 * Math.PI;
            }
            else if (arcAngle < 0 && circleArcAngle < 0)
            {
                circleArcAngle += 2 * Math.PI;
            }

            // The height angle must share the sign of the sweep so that CalculateSlices sees it as
            // a part of the arc. For example, a sweep of +4 rad with a height at -1 becomes +5.28.
            if (circleArcAngle > 0 && circleHeightAngle < 0)
            {
                circleHeightAngle += 2 * Math.PI;
            }
            else if (circleArcAngle < 0 && circleHeightAngle > 0)
            {
                circleHeightAngle -= 2 * Math.PI;
            }

            PointCollection arcPoints = new PointCollection();
            double sum = 0;
            double maximumSliceAngle = GetMaximumSliceAngle(circleRadius);
            IList<double> slices = CalculateSlices(circleArcAngle, circleHeightAngle, maximumSliceAngle);
            // Passes the same angles and maximum as CalculateSlices so that heights[i] matches
            // slices[i].
            IList<double> heights = InterpolateArcHeights(start.Z, height.Z, end.Z, circleArcAngle, circleHeightAngle, maximumSliceAngle);

            for (int i = 0; i < slices.Count; i++)
            {
                // Slices are increments, so the running sum is the angle from the start vector.
                // The first slice is 0, which makes the first point the start point.
                sum += slices[i];

                double angle = sum + angleWithXaxis;
                // Coordinates are rounded to 2 decimals, so arc vertices may differ slightly from
                // the exact circle and from the start and end inputs.
                double x = Math.Round(circleCenter.X + (circleRadius * Math.Cos(angle)), 2);
                double y = Math.Round(circleCenter.Y + (circleRadius * Math.Sin(angle)), 2);
                var point = new MapPoint(x, y) { Z = heights[i] };

                // Every arc point takes the spatial reference of the start point.
                point.SpatialReference = start.SpatialReference;

                arcPoints.Add(point);
            }

            return new Polyline()
            {
                Paths =
                    {
                        arcPoints
                    }
            };
        }

        /// <summary>
        /// Unions all given envelopes.
        /// </summary>
        /// <param name="envelopes">Envelopes.</param>
        /// <returns>Union of given envelopes.</returns>
        public static Envelope Union(this IEnumerable<Envelope> envelopes)
        {
            // Null and empty envelopes are dropped so that they cannot widen or break the union.
            // The result is materialized so that Any, First and Skip do not re-run the filter.
            envelopes = envelopes.Where(envelope => envelope != null && !envelope.IsEmpty()).ToList();

            // We need to check if enumerable is empty and return empty envelope if it is,
            // so aggregate doesn't throw exception.
            if (!envelopes.Any())
            {
                return new Envelope();
            }

            Envelope first = envelopes.First();
            return envelopes.Skip(1).Aggregate(first, (current, envelope) => current.Union(envelope));
        }        

        /// <summary>
        /// Determines whether envelope is empty.
        /// </summary>
        /// <param name="envelope">Envelope.</param>
        /// <returns>True if envelope is empty, false otherwise.</returns>
        public static bool IsEmpty(this Envelope envelope)
        {
            // Treated as empty only when all four bounds are NaN. A partially set envelope counts
            // as non-empty.
            return double.IsNaN(envelope.XMin) && double.IsNaN(envelope.XMax) && double.IsNaN(envelope.YMin) && double.IsNaN(envelope.YMax);
        }
        
        // Uses raycast algorithm to check for point in polygon intersection.
        /// <summary>
        /// Determines whether a given polygon vertex contains point which is not node.
        /// </summary>
        /// <param name="polygon">Polygon.</param>
        /// <param name="point">Point.</param>
        /// <returns>
        /// True if polygon contains vertex which is not node, false otherwise.
        /// </returns>
        public static bool IsVertexInside(this Polygon polygon, MapPoint point)
        {
            // A cheap extent rejection before running the ray cast over every ring.
            if (!polygon.Extent.Intersects(point.Extent))
            {
                return false;
            }

            // Check outer ring first and then inner ring for all others.
            return polygon.Rings.Where(x => x.IsClockwise()).Any(r => IsPointInsidePolygonRing(point, r)) &&
                   !polygon.Rings.Where(x => !x.IsClockwise()).Any(r => IsPointInsidePolygonRing(point, r));
        }

        /// <summary>
        /// Determines whether line segment given with two vertices intersects envelope. 
        /// </summary>
        /// <param name="a">First vertex.</param>
        /// <param name="b">Second vertex.</param>
        /// <param name="envelope">Envelope.</param>
        /// <returns>True if line segment intersects envelope, false otherwise.</returns>
        /// <exception cref="System.ArgumentNullException">Envelope input parameter is null.</exception>
        public static bool IsLineSegmentIntersectingEnvelope(MapPoint a, MapPoint b, Envelope envelope)
        {
            if (envelope == null)
            {
                throw new ArgumentNullException("envelope");
            }

            var envelopeEquation1 = GeometryUtils.GetLineEquationCoeficients(envelope.XMin, envelope.YMin, envelope.XMax, envelope.YMin);
            var envelopeEquation2 = GeometryUtils.GetLineEquationCoeficients(envelope.XMax, envelope.YMin, envelope.XMax, envelope.YMax);
            var envelopeEquation3 = GeometryUtils.GetLineEquationCoeficients(envelope.XMax, envelope.YMax, envelope.XMin, envelope.YMax);
            var envelopeEquation4 = GeometryUtils.GetLineEquationCoeficients(envelope.XMin, envelope.YMax, envelope.XMin, envelope.YMin);

            return IsLineSegmentIntersectingEnvelope(a, b, envelope, new[] { envelopeEquation1, envelopeEquation2, envelopeEquation3, envelopeEquation4 });
        }

        /// <summary>
        /// Determines whether line segment given with two vertices intersects envelope. 
        /// </summary>
        /// <param name="a">First vertex.</param>
        /// <param name="b">Second vertex.</param>
        /// <param name="envelope">Envelope.</param>
        /// <param name="envelopeLineCoeficients">Coeficients of line equations created in line given in form <c>'ax + by = c'</c> for each side of envolope.</param>
        /// <returns>True if line segment intersects envelope, false otherwise.</returns>
        /// <exception cref="System.ArgumentException">Envelope must be given by exactly 4 line coeficients!</exception>
        public static bool IsLineSegmentIntersectingEnvelope(
            MapPoint a, 
            MapPoint b, 
            Envelope envelope, 
            Tuple<double, double, double>[] envelopeLineCoeficients)
        {
            if (envelopeLineCoeficients == null)
            {
                throw new ArgumentNullException("envelopeLineCoeficients");
            }

            if (envelopeLineCoeficients.Length != 4)
            {
                throw new ArgumentException("Envelope must be given by exactly 4 line coeficients!");
            }

            var lineCoeficients = GeometryUtils.GetLineEquationCoeficients(a.X, a.Y, b.X, b.Y);

            var vertices = new[]
                               {
                                   new MapPoint(envelope.XMin, envelope.YMin, envelope.XMax, envelope.YMin),
                                   new MapPoint(envelope.XMax, envelope.YMin, envelope.XMax, envelope.YMax),
                                   new MapPoint(envelope.XMax, envelope.YMax, envelope.XMin, envelope.YMax),
                                   new MapPoint(envelope.XMin, envelope.YMax, envelope.XMin, envelope.YMin)
                               };

            // If every corner lies on one side of the segment's infinite line, the segment cannot
            // reach the envelope. Points exactly on the line (value 0) never count as a side
            // change.
            if (DoesAllPointsLieOnSameSideOfTheLine(lineCoeficients, vertices))
            {
                return false;
            }

            // After the line is known to cut the envelope, the segment intersects only if its
            // bounding box overlaps, or touches, the envelope. An enclosed segment reports true.
            return Math.Min(a.X, b.X) <= envelope.XMax && Math.Max(a.X, b.X) >= envelope.XMin &&
                   Math.Min(a.Y, b.Y) <= envelope.YMax && Math.Max(a.Y, b.Y) >= envelope.YMin;
        }

        /// <summary>
        /// Determines whether given line segments intersects.
        /// </summary>
        /// <param name="segment1">Line segment 1.</param>
        /// <param name="segment2">Line segment 2.</param>
        /// <returns>True if line segments intersects, false otherwise..</returns>
        public static bool DoesLineSegmentsIntersect(Tuple<MapPoint, MapPoint> segment1, Tuple<MapPoint, MapPoint> segment2)
        {
            Tuple<double, double, double> lineEquation1 = GeometryUtils.GetLineEquationCoeficients(segment1.Item1.X, segment1.Item1.Y, segment1.Item2.X, segment1.Item2.Y);
            Tuple<double, double, double> lineEquation2 = GeometryUtils.GetLineEquationCoeficients(segment2.Item1.X, segment2.Item1.Y, segment2.Item2.X, segment2.Item2.Y);

            bool segment2StraddlesLine1 = DoesPointsLieOnBothSidesOfTheLine(lineEquation1, new[] { new MapPoint(segment2.Item1.X, segment2.Item1.Y), new MapPoint(segment2.Item2.X, segment2.Item2.Y) });
            bool segment1StraddlesLine2 = DoesPointsLieOnBothSidesOfTheLine(lineEquation2, new[] { new MapPoint(segment1.Item1.X, segment1.Item1.Y), new MapPoint(segment1.Item2.X, segment1.Item2.Y) });

            // Strict crossing test: each segment's endpoints must lie strictly on opposite sides
            // of the other's line. Touching at an endpoint, or collinear overlap, counts as not
            // intersecting.
            return segment2StraddlesLine1 & segment1StraddlesLine2;
        }

        /// <summary>
        /// Gets the line segments intersection.
        /// </summary>
        /// <param name="segment1">Line segment 1.</param>
        /// <param name="segment2">Line segment 2.</param>
        /// <returns>Intersection of line segments if they exist, null otherwise.</returns>
        public static MapPoint GetLineSegmentsIntersection(Tuple<MapPoint, MapPoint> segment1, Tuple<MapPoint, MapPoint> segment2)
        {
            if (!DoesLineSegmentsIntersect(segment1, segment2))
            {
                return null;
            }

            var lineEquation1 = GeometryUtils.GetLineEquationCoeficients(segment1.Item1.X, segment1.Item1.Y, segment1.Item2.X, segment1.Item2.Y);
            var lineEquation2 = GeometryUtils.GetLineEquationCoeficients(segment2.Item1.X, segment2.Item1.Y, segment2.Item2.X, segment2.Item2.Y);

            try
            {
                Point intersection = GeometryUtils.GetLinesIntersection(lineEquation1, lineEquation2);
                // The intersection carries Z = 0 and no spatial reference, whatever the inputs
                // had.
                return new MapPoint(intersection.X, intersection.Y) { Z = 0 };
            }
            catch (ArgumentException)
            {
                return null;
            }
        }

        /// <summary>
        /// Determines whether given vertex lies on given line segment given by its two points.
        /// </summary>
        /// <param name="vertex">Vertex.</param>
        /// <param name="lineSegment">Line segment given by its two points.</param>
        /// <returns>True if given vertex is on given line segment, false otherwise.</returns>
        public static bool IsVertexOnLineSegment(MapPoint vertex, Tuple<MapPoint, MapPoint> lineSegment)
        {
            MapPoint p1 = lineSegment.Item1;
            MapPoint p2 = lineSegment.Item2;

            // Check if point lies on line first, it doesn't matter how big the line it.
            var lineEquation1 = GeometryUtils.GetLineEquationCoeficients(p1.X, p1.Y, p2.X, p2.Y);
            if (Math.Abs((lineEquation1.Item1 * vertex.X) + (lineEquation1.Item2 * vertex.Y) - lineEquation1.Item3) > 0.01)
            {
                return false;
            }

            // if point lies on line, check if lies between points.
            var minX = Math.Min(p1.X, p2.X);
            var maxX = Math.Max(p1.X, p2.X);
            var minY = Math.Min(p1.Y, p2.Y);
            var maxY = Math.Max(p1.Y, p2.Y);

            // The -0.01 margin accepts points up to 0.01 outside the segment's bounding box,
            // matching the tolerance of the line test above.
            var doesPointLieBetweenHorizontalLimits = vertex.X - minX > -0.01 && maxX - vertex.X > -0.01;
            var doesPointLieBetweenVerticalLimits = vertex.Y - minY > -0.01 && maxY - vertex.Y > -0.01;

            return doesPointLieBetweenHorizontalLimits & doesPointLieBetweenVerticalLimits;
        }

        /// <summary>
        /// Determines whether this envelope contains all parameter envelope extent.
        /// </summary>
        /// <param name="parentExtent">This envelope.</param>
        /// <param name="extent">Other envelope.</param>
        /// <returns>True if this envelope contains all parameter envelope extent, false otherwise.</returns>
        public static bool Contains(this Envelope parentExtent, Envelope extent)
        {
            // Strict comparisons: an envelope sharing any edge with the parent is not contained,
            // and an envelope never contains itself.
            return parentExtent.XMin < extent.XMin && parentExtent.YMin < extent.YMin && parentExtent.XMax > extent.XMax && parentExtent.YMax > extent.YMax;
        }

        /// <summary>
        /// Determines whether this envelope contains given point.
        /// </summary>
        /// <param name="extent">This envelope.</param>
        /// <param name="x">X coordinate.</param>
        /// <param name="y">Y coordinate.</param>
        /// <returns>True if this envelope contains given point, false otherwise.</returns>
        public static bool Contains(this Envelope extent, double x, double y)
        {
            // Points exactly on the envelope border are not contained.
            return extent.XMin < x && extent.YMin < y && extent.XMax > x && extent.YMax > y;
        }

        /// <summary>
        /// Determines whether this envelope contains given point.
        /// </summary>
        /// <param name="extent">This envelope.</param>
        /// <param name="point">Point.</param>
        /// <returns>True if this envelope contains given point, false otherwise.</returns>
        public static bool Contains(this Envelope extent, MapPoint point)
        {
            return extent.Contains(point.X, point.Y);
        }

        /// <summary>
        /// Determines whether this polygon ring is clockwise rotated.
        /// </summary>
        /// <param name="pointCollection">Polygon ring.</param>
        /// <returns>True if polygon ring is clockwise rotated, false otherwise.</returns>
        public static bool IsClockwise(this PointCollection pointCollection)
        {
            // Rings of two or fewer points have no orientation and are reported as clockwise.
            if (pointCollection.Count <= 2)
            {
                return true;
            }

            double value = 0;
            // Shoelace-style sum of (x_i - x_{i-1})(y_i + y_{i-1}), measured relative to the first
            // point to reduce magnitude. A non-negative sum means clockwise in a Y-up system. For
            // example, (0,0),(0,1),(1,1),(1,0),(0,0) sums to 2, so it is clockwise.
            for (int i = 1; i < pointCollection.Count; i++)
            {
                double y1 = pointCollection[i].Y - pointCollection[0].Y;
                double y0 = pointCollection[i - 1].Y - pointCollection[0].Y;
                value += (pointCollection[i].X - pointCollection[i - 1].X) * (y1 + y0);
            }

            return value >= 0; 
        }
        
        /// <summary>
        /// Returns pointsCount+1 points, going counter-clockwise from angle 0. The final point
        /// repeats the first, closing the ring. pointsCount must be positive, since 0 gives an
        /// infinite step.
        /// </summary>
        private static PointCollection GetCircle(MapPoint center, double radius, int pointsCount)
        {
            PointCollection points = new PointCollection();

            double angle = (2 * Math.PI) / pointsCount;
            for (int i = 0; i <= pointsCount; i++)
            {
                double angleInRad = angle * i;

                double x = center.X + (radius * Math.Cos(angleInRad));
                double y = center.Y + (radius * Math.Sin(angleInRad));
                points.Add(new MapPoint(x, y) { Z = 0, SpatialReference = center.SpatialReference });
            }

            return points;
        }

        /// <summary>
        /// Splits an arc into signed angle steps: a leading 0 for the start point, then equal steps
        /// up to angleToInclude, then equal steps to arcAngle, each step no larger than
        /// maximumSliceAngle. Both angles must have the same sign and |angleToInclude| must not
        /// exceed |arcAngle|. Example: arcAngle 1.0, angleToInclude 0.3, max 0.2 gives [0, 0.15,
        /// 0.15, 0.175, 0.175, 0.175, 0.175].
        /// </summary>
        private static IList<double> CalculateSlices(double arcAngle, double angleToInclude, double maximumSliceAngle)
        {
            if (arcAngle > 0 && angleToInclude < 0 || arcAngle < 0 && angleToInclude > 0)
            {
                throw new InvalidOperationException("Arc angle and angle to include must be both greater or less than 0!");
            }

            int additionalMultiplier = arcAngle < 0 ? -1 : 1;
            arcAngle = Math.Abs(arcAngle);
            angleToInclude = Math.Abs(angleToInclude);

            if (angleToInclude > arcAngle)
            {
                throw new InvalidOperationException("Arc to include cannot be larger than ar angle!");
            }

            // A near-zero arc yields a single zero slice, which is the start point only.
            if (Math.Abs(arcAngle) < 0.0001)
            {
                return new double[1];
            }

            // Capacity is only a hint. A negative value, for example from a zero maximum slice
            // angle overflowing the cast, would make the List constructor throw, so a small
            // positive size is used instead.
            int initialArrayListSize = (int)Math.Ceiling(arcAngle / maximumSliceAngle) + 2;
            if (initialArrayListSize < 0)
            {
                initialArrayListSize = 5;
            }

            var slices = new List<double>(initialArrayListSize) { 0 };

            int numberOfPartsToInclude = (int)Math.Ceiling(angleToInclude / maximumSliceAngle);
            double valueToInclude = angleToInclude / numberOfPartsToInclude;
            for (int i = 0; i < numberOfPartsToInclude; i++)
            {
                slices.Add(valueToInclude * additionalMultiplier);
            }

            numberOfPartsToInclude = (int)Math.Ceiling((arcAngle - angleToInclude) / maximumSliceAngle);
            valueToInclude = (arcAngle - angleToInclude) / numberOfPartsToInclude;
            for (int i = 0; i < numberOfPartsToInclude; i++)
            {
                slices.Add(valueToInclude * additionalMultiplier);
            }

            return slices;
        }

        /// <summary>
        /// Produces one height per slice from CalculateSlices, so the two lists line up index by
        /// index when given the same angles and maximum. Heights are linear from start to
        /// intermediate and then from intermediate to end. NaN heights count as 0, and results are
        /// rounded to 2 decimals.
        /// </summary>
        private static IList<double> InterpolateArcHeights(double startHeight, double intermediateHeight, double endHeight, double arcAngle, double heightAngle, double maximumSliceAngle)
        {
            arcAngle = Math.Abs(arcAngle);
            heightAngle = Math.Abs(heightAngle);

            startHeight = double.IsNaN(startHeight) ? 0 : startHeight;
            intermediateHeight = double.IsNaN(intermediateHeight) ? 0 : intermediateHeight;
            endHeight = double.IsNaN(endHeight) ? 0 : endHeight;

            int initialArrayListSize = (int)Math.Ceiling(arcAngle / maximumSliceAngle) + 2;
            if (initialArrayListSize < 0)
            {
                initialArrayListSize = 5;
            }
            
            var heights = new List<double>(initialArrayListSize) { startHeight };

            int numberOfPartsToInclude = (int)Math.Ceiling(heightAngle / maximumSliceAngle);
            double heightToInclude = (intermediateHeight - startHeight) / numberOfPartsToInclude;
            // Runs one step fewer than the part count because the intermediate height is appended
            // exactly afterwards. This keeps the count equal to the slice count and avoids
            // rounding drift at the joint.
            for (int i = 0; i < numberOfPartsToInclude - 1; i++)
            {
                heights.Add(heights[heights.Count - 1] + heightToInclude);
            }

            heights.Add(intermediateHeight);
            // If the height point sits exactly at the end angle, this count is 0 and the division
            // below yields infinity or NaN. The loop then does not run, and the end height is
            // still appended.
            numberOfPartsToInclude = (int)Math.Ceiling((arcAngle - heightAngle) / maximumSliceAngle);
            heightToInclude = (endHeight - intermediateHeight) / numberOfPartsToInclude;
            for (int i = 0; i < numberOfPartsToInclude - 1; i++)
            {
                heights.Add(heights[heights.Count - 1] + heightToInclude);
            }

            heights.Add(endHeight);

            return heights.Select(x => Math.Round(x, 2)).ToList();
        }

        /// <summary>
        /// Maximum angle per arc segment in radians, shrinking as the radius grows: 30° below 0.2,
        /// 6° above 10. Between 0.2 and 1 it is -12.5r+32.5° (r=0.2 gives 30°, r=1 gives 20°).
        /// Between 1 and 10 it is -(140/90)r+1940/90° (r=1 gives 20°, r=10 gives 6°), so the pieces
        /// join continuously.
        /// </summary>
        private static double GetMaximumSliceAngle(double circleRadius)
        {
            if (circleRadius < 0.2)
            {
                return Math.PI / 6; 
            }

            if (circleRadius > 10)
            {
                return Math.PI / 30;
            }
            
            if (circleRadius < 1)
            {
                return GeometryUtils.DegreeToRadian(-12.5 * circleRadius + 32.5);
            }
            
            return GeometryUtils.DegreeToRadian(-(140d / 90d) * circleRadius + (1940 / 90d));
        }

        private static bool DoesAllPointsLieOnSameSideOfTheLine(Tuple<double, double, double> line, IEnumerable<MapPoint> points)
        {
            double? previousValue = null;
            foreach (MapPoint point in points)
            {
                double calculationResult = line.Item1 * point.X + line.Item2 * point.Y - line.Item3;
                if (!previousValue.HasValue)
                {
                    previousValue = calculationResult;
                }
                else
                {
                    if ((previousValue < 0 && calculationResult > 0)
                        || (previousValue > 0 && calculationResult < 0))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        private static bool DoesPointsLieOnBothSidesOfTheLine(Tuple<double, double, double> line, IEnumerable<MapPoint> points)
        {
            double? previousValue = null;
            foreach (MapPoint point in points)
            {
                double calculationResult = line.Item1 * point.X + line.Item2 * point.Y - line.Item3;
                if (!previousValue.HasValue)
                {
                    previousValue = calculationResult;
                }
                else
                {
                    if (previousValue < 0 && calculationResult > 0
                        || previousValue > 0 && calculationResult < 0)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
        
        /// <summary>
        /// Even-odd ray casting: every ring edge that crosses the horizontal line through the
        /// point, to the right of the point, toggles the result. The strict Y comparison means
        /// horizontal edges never divide by zero. Points exactly on an edge may fall either way.
        /// </summary>
        private static bool IsPointInsidePolygonRing(MapPoint point, IList<MapPoint> polygonRing)
        {
            bool inside = false;
            for (int i = 0, j = polygonRing.Count - 1; i < polygonRing.Count; j = i++)
            {
                if ((polygonRing[i].Y > point.Y) != (polygonRing[j].Y > point.Y) &&
                    (point.X < (polygonRing[j].X - polygonRing[i].X) * (point.Y - polygonRing[i].Y) / (polygonRing[j].Y - polygonRing[i].Y) + polygonRing[i].X))
                {
                    inside = !inside;
                }
            }
            
            return inside;
        }
    }
}
