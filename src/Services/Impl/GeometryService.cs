using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using ESRI.ArcGIS.Client.Geometry;
using Welnevel.Ted.Editor.Managers.Projects;
using Welnevel.Ted.Editor.Services.API;
using Geometry = ESRI.ArcGIS.Client.Geometry.Geometry;

namespace Welnevel.Ted.Editor.Services.Impl
{
    /// <summary>
    /// Geometry operations computed in the program itself: feature queries by geometry, clipping
    /// to an envelope and the S-JTSK to WGS84 projection.
    /// </summary>
    public class GeometryService : IGeometryService
    {
        /// <summary>
        /// Ids of the layer's features whose geometry meets the given one (touching counts). Deleted
        /// features count only when asked for and while the layer shows them.
        /// </summary>
        public Task<IEnumerable<object>> GetIntersectingFeaturesIds(TedFeatureLayer featureLayer, Geometry geometry, bool includeVisibleDeleted = false)
        {
            var includeDeleted = includeVisibleDeleted && featureLayer.ShowingDeletedFeatures;
            var ids = featureLayer.Features
                .Where(x => x.Geometry != null && (!x.IsDeleted || includeDeleted) && Intersects(x.Geometry, geometry))
                .Select(x => x.ObjectId)
                .ToList();

            return Task.FromResult<IEnumerable<object>>(ids);
        }

        /// <summary>
        /// The part of a polygon inside an envelope, as a polygon whose rings keep
        /// their orientation; null when nothing is inside or either geometry is missing.
        /// </summary>
        public Geometry Intersection(Geometry geometry1, Geometry geometry2)
        {
            if (geometry1 == null || geometry2 == null)
            {
                return null;
            }

            var clip = geometry2 as Envelope;
            if (clip == null || !(geometry1 is Polygon))
            {
                throw new NotSupportedException(string.Format("Only a polygon can be clipped, and only to an envelope: {0}, {1}", geometry1, geometry2));
            }

            var rings = Areas(geometry1).Select(x => ClipRing(x, clip)).Where(x => x.Count > 2)
                .Select(x => new PointCollection(x.Concat(new[] { (MapPoint)x[0].Clone() })))
                .ToList();

            return rings.Any()
                ? new Polygon { Rings = new ObservableCollection<PointCollection>(rings), SpatialReference = geometry1.SpatialReference }
                : null;
        }

        /// <summary>
        /// Latitude (Y) and longitude (X) in degrees on WGS84 (WKID 4326) of a point in S-JTSK
        /// Krovak East North (WKID 102067): the inverse Krovak projection on the Bessel ellipsoid,
        /// then the EPSG "S-JTSK to WGS 84" Helmert transformation for Czechia (accuracy 1 m).
        /// </summary>
        public Task<MapPoint> ProjectPointFromSJTSKToWGS84Async(MapPoint point)
        {
            var bessel = Krovak.Inverse(-point.Y, -point.X);
            var wgs84 = Helmert.ToWgs84(bessel.Item1, bessel.Item2);

            return Task.FromResult(new MapPoint(wgs84.Item2 * 180 / Math.PI, wgs84.Item1 * 180 / Math.PI, new SpatialReference(4326)));
        }

        private static bool Intersects(Geometry a, Geometry b)
        {
            var segmentsA = Segments(a).ToList();
            var segmentsB = Segments(b).ToList();
            IList<IList<MapPoint>> areasA = Areas(a), areasB = Areas(b);

            return segmentsA.Any(x => segmentsB.Any(y => SegmentsMeet(x.Item1, x.Item2, y.Item1, y.Item2)))
                || segmentsA.Any(x => IsInside(x.Item1, areasB))
                || segmentsB.Any(x => IsInside(x.Item1, areasA));
        }

        /// <summary>
        /// Boundary segments; a point is a segment of no length.
        /// </summary>
        private static IEnumerable<Tuple<MapPoint, MapPoint>> Segments(Geometry geometry)
        {
            var point = geometry as MapPoint;
            if (point != null)
            {
                return new[] { Tuple.Create(point, point) };
            }

            var polyline = geometry as Polyline;
            var parts = polyline != null ? polyline.Paths.Select(x => (IList<MapPoint>)x) : Areas(geometry).Select(x => x.Concat(new[] { x[0] }).ToList());

            return parts.SelectMany(x => x.Take(x.Count - 1).Select((y, i) => Tuple.Create(y, x[i + 1])));
        }

        /// <summary>
        /// Rings of an area without their closing point; none for points and lines.
        /// </summary>
        private static IList<IList<MapPoint>> Areas(Geometry geometry)
        {
            var envelope = geometry as Envelope;
            if (envelope != null)
            {
                return new IList<MapPoint>[]
                {
                    new[]
                    {
                        new MapPoint(envelope.XMin, envelope.YMin), new MapPoint(envelope.XMin, envelope.YMax),
                        new MapPoint(envelope.XMax, envelope.YMax), new MapPoint(envelope.XMax, envelope.YMin)
                    }
                };
            }

            var polygon = geometry as Polygon;
            return polygon == null
                ? new IList<MapPoint>[0]
                : polygon.Rings.Where(x => x.Count > 0)
                    .Select(x => (IList<MapPoint>)(x[0].Equals(x[x.Count - 1]) ? x.Take(x.Count - 1).ToList() : x.ToList()))
                    .ToList();
        }

        /// <summary>
        /// Even-odd rule over all rings, so holes are outside.
        /// </summary>
        private static bool IsInside(MapPoint point, IEnumerable<IList<MapPoint>> rings)
        {
            var inside = false;
            foreach (var ring in rings)
            {
                for (int i = 0, j = ring.Count - 1; i < ring.Count; j = i++)
                {
                    if ((ring[i].Y > point.Y) != (ring[j].Y > point.Y)
                        && point.X < (ring[j].X - ring[i].X) * (point.Y - ring[i].Y) / (ring[j].Y - ring[i].Y) + ring[i].X)
                    {
                        inside = !inside;
                    }
                }
            }

            return inside;
        }

        private static bool SegmentsMeet(MapPoint p1, MapPoint q1, MapPoint p2, MapPoint q2)
        {
            int o1 = Orientation(p1, q1, p2), o2 = Orientation(p1, q1, q2), o3 = Orientation(p2, q2, p1), o4 = Orientation(p2, q2, q1);

            return o1 != o2 && o3 != o4
                || o1 == 0 && IsWithin(p2, p1, q1) || o2 == 0 && IsWithin(q2, p1, q1)
                || o3 == 0 && IsWithin(p1, p2, q2) || o4 == 0 && IsWithin(q1, p2, q2);
        }

        private static int Orientation(MapPoint a, MapPoint b, MapPoint c)
        {
            return Math.Sign((b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X));
        }

        private static bool IsWithin(MapPoint point, MapPoint a, MapPoint b)
        {
            return point.X >= Math.Min(a.X, b.X) && point.X <= Math.Max(a.X, b.X) && point.Y >= Math.Min(a.Y, b.Y) && point.Y <= Math.Max(a.Y, b.Y);
        }

        /// <summary>
        /// Sutherland-Hodgman clipping of a ring to the envelope, one side after another.
        /// </summary>
        private static IList<MapPoint> ClipRing(IList<MapPoint> ring, Envelope clip)
        {
            var sides = new Func<MapPoint, double>[]
            {
                p => p.X - clip.XMin, p => clip.XMax - p.X, p => p.Y - clip.YMin, p => clip.YMax - p.Y
            };

            foreach (var inside in sides)
            {
                var input = ring;
                ring = new List<MapPoint>();
                for (int i = 0; i < input.Count; i++)
                {
                    MapPoint previous = input[(i + input.Count - 1) % input.Count], current = input[i];
                    double dPrevious = inside(previous), dCurrent = inside(current);
                    if (dCurrent >= 0 != dPrevious >= 0)
                    {
                        var t = dPrevious / (dPrevious - dCurrent);
                        ring.Add(new MapPoint(previous.X + t * (current.X - previous.X), previous.Y + t * (current.Y - previous.Y), current.SpatialReference));
                    }

                    if (dCurrent >= 0)
                    {
                        ring.Add((MapPoint)current.Clone());
                    }
                }
            }

            return ring;
        }

        /// <summary>
        /// Krovak oblique conformal conic projection of S-JTSK (EPSG method 9819) on the Bessel 1841
        /// ellipsoid, with the constants of EPSG:5514.
        /// </summary>
        private static class Krovak
        {
            private const double Rho = Math.PI / 180;
            private static readonly double E = Math.Sqrt(Helmert.BesselE2);
            private static readonly double LatC = 49.5 * Rho, LonO = (24 + 50.0 / 60) * Rho;
            private static readonly double AlphaC = (30 + 17.0 / 60 + 17.30311 / 3600) * Rho, LatP = 78.5 * Rho;
            private static readonly double B = Math.Sqrt(1 + Helmert.BesselE2 * Math.Pow(Math.Cos(LatC), 4) / (1 - Helmert.BesselE2));
            private static readonly double A = Helmert.BesselA * Math.Sqrt(1 - Helmert.BesselE2) / (1 - Helmert.BesselE2 * Math.Pow(Math.Sin(LatC), 2));
            private static readonly double Gamma0 = Math.Asin(Math.Sin(LatC) / B);
            private static readonly double T0 = Math.Tan(Math.PI / 4 + Gamma0 / 2) * Math.Pow((1 + E * Math.Sin(LatC)) / (1 - E * Math.Sin(LatC)), E * B / 2)
                / Math.Pow(Math.Tan(Math.PI / 4 + LatC / 2), B);
            private static readonly double N = Math.Sin(LatP);
            private static readonly double R0 = 0.9999 * A / Math.Tan(LatP);

            /// <summary>
            /// Latitude and longitude (radians, Greenwich) of the southing and westing.
            /// </summary>
            public static Tuple<double, double> Inverse(double southing, double westing)
            {
                var r = Math.Sqrt(southing * southing + westing * westing);
                var d = Math.Atan2(westing, southing) / Math.Sin(LatP);
                var t = 2 * (Math.Atan(Math.Pow(R0 / r, 1 / N) * Math.Tan(Math.PI / 4 + LatP / 2)) - Math.PI / 4);
                var u = Math.Asin(Math.Cos(AlphaC) * Math.Sin(t) - Math.Sin(AlphaC) * Math.Cos(t) * Math.Cos(d));
                var v = Math.Asin(Math.Cos(t) * Math.Sin(d) / Math.Cos(u));

                var lat = u;
                for (var i = 0; i < 10; i++)
                {
                    lat = 2 * (Math.Atan(Math.Pow(T0, -1 / B) * Math.Pow(Math.Tan(u / 2 + Math.PI / 4), 1 / B)
                        * Math.Pow((1 + E * Math.Sin(lat)) / (1 - E * Math.Sin(lat)), E / 2)) - Math.PI / 4);
                }

                return Tuple.Create(lat, LonO - v / B);
            }
        }

        /// <summary>
        /// EPSG "S-JTSK to WGS 84" for Czechia: a seven-parameter Helmert transformation of
        /// geocentric coordinates, coordinate frame rotation convention.
        /// </summary>
        private static class Helmert
        {
            public const double BesselA = 6377397.155;
            public static readonly double BesselE2 = E2(1 / 299.1528128);
            private const double Wgs84A = 6378137;
            private static readonly double Wgs84E2 = E2(1 / 298.257223563);

            private const double Tx = 572.213, Ty = 85.334, Tz = 461.94, Scale = 1 + 3.5378e-6;
            private const double ArcSecond = Math.PI / 648000;
            private const double Rx = -4.9732 * ArcSecond, Ry = -1.529 * ArcSecond, Rz = -5.2484 * ArcSecond;

            /// <summary>
            /// WGS84 latitude and longitude (radians) of a point on the Bessel ellipsoid (height 0).
            /// </summary>
            public static Tuple<double, double> ToWgs84(double lat, double lon)
            {
                var n = BesselA / Math.Sqrt(1 - BesselE2 * Math.Pow(Math.Sin(lat), 2));
                double x = n * Math.Cos(lat) * Math.Cos(lon), y = n * Math.Cos(lat) * Math.Sin(lon), z = n * (1 - BesselE2) * Math.Sin(lat);

                double x2 = Tx + Scale * (x + Rz * y - Ry * z), y2 = Ty + Scale * (-Rz * x + y + Rx * z), z2 = Tz + Scale * (Ry * x - Rx * y + z);

                var p = Math.Sqrt(x2 * x2 + y2 * y2);
                var lat2 = Math.Atan2(z2, p * (1 - Wgs84E2));
                for (var i = 0; i < 10; i++)
                {
                    var n2 = Wgs84A / Math.Sqrt(1 - Wgs84E2 * Math.Pow(Math.Sin(lat2), 2));
                    lat2 = Math.Atan2(z2 + Wgs84E2 * n2 * Math.Sin(lat2), p);
                }

                return Tuple.Create(lat2, Math.Atan2(y2, x2));
            }

            private static double E2(double flattening)
            {
                return flattening * (2 - flattening);
            }
        }
    }
}
