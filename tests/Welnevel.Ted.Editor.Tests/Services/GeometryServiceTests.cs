using System;
using System.Collections.ObjectModel;
using System.Linq;
using ESRI.ArcGIS.Client.Geometry;
using Welnevel.Ted.Editor.Helpers;
using Welnevel.Ted.Editor.Services.Impl;
using Xunit;

namespace Welnevel.Ted.Editor.Tests.Services
{
    public class GeometryServiceTests
    {
        private static Polygon Polygon(params double[][] rings) => new Polygon
        {
            Rings = new ObservableCollection<PointCollection>(rings.Select(r =>
                new PointCollection(Enumerable.Range(0, r.Length / 2).Select(i => new MapPoint(r[2 * i], r[2 * i + 1])))))
        };

        // The local validations clip the edit area to the visible extent and test points with
        // EsriUtils.IsVertexInside, which needs clockwise outer rings and anticlockwise holes.
        [Fact]
        public void Intersection_ClipsTheEditAreaToTheVisibleExtent()
        {
            // A U open to the top (the notch is 4..6 in X above Y 4), with a hole at (2..3, 1..2).
            var editArea = Polygon(
                new double[] { 0, 0, 0, 10, 4, 10, 4, 4, 6, 4, 6, 10, 10, 10, 10, 0, 0, 0 },
                new double[] { 2, 1, 3, 1, 3, 2, 2, 2, 2, 1 });
            editArea.SpatialReference = new SpatialReference(102067);

            var visible = (Polygon)new GeometryService().Intersection(editArea, new Envelope(1, -5, 8, 6));

            Assert.Equal(102067, visible.SpatialReference.Wkid);
            Assert.True(visible.IsVertexInside(new MapPoint(1.5, 5)));
            Assert.True(visible.IsVertexInside(new MapPoint(7, 0.5)));
            Assert.False(visible.IsVertexInside(new MapPoint(5, 5)));      // in the notch
            Assert.False(visible.IsVertexInside(new MapPoint(2.5, 1.5)));  // in the hole
            Assert.False(visible.IsVertexInside(new MapPoint(0.5, 5)));    // edit area, left of the extent
            Assert.False(visible.IsVertexInside(new MapPoint(9, 5)));      // edit area, right of the extent
            Assert.All(visible.Rings, r => Assert.Equal(r[0], r[r.Count - 1]));

            Assert.Null(new GeometryService().Intersection(editArea, new Envelope(20, 20, 30, 30)));
            Assert.Null(new GeometryService().Intersection(editArea, null));
        }

        // Reference: the Krovak example point of EPSG Guidance Note 7-2 (Southing 1050538.63 m,
        // Westing 568991.00 m, i.e. -568991.00 / -1050538.63 in Krovak East North), on WGS84
        // 50.208297095 N, 16.848326786 E by PROJ 9.1 (EPSG:5514 to EPSG:4326, the 1 m
        // transformation for Czechia).
        [Fact]
        public void ProjectPointFromSJTSKToWGS84_MatchesAReferencePointWithinAMetre()
        {
            var wgs84 = new GeometryService().ProjectPointFromSJTSKToWGS84Async(new MapPoint(-568991.00, -1050538.63)).Result;

            var north = (wgs84.Y - 50.208297095) * 111200;
            var east = (wgs84.X - 16.848326786) * 111200 * Math.Cos(50.2083 * Math.PI / 180);
            Assert.True(Math.Sqrt(north * north + east * east) < 1, $"{wgs84.Y} N, {wgs84.X} E");
            Assert.Equal(4326, wgs84.SpatialReference.Wkid);
        }
    }
}
