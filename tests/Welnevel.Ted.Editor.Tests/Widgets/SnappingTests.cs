using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using ESRI.ArcGIS.Client.Geometry;
using Welnevel.Ted.Editor.Managers.Projects;
using Welnevel.Ted.Editor.Widgets.Snapping;
using Welnevel.Ted.Editor.Widgets.Snapping.Calculators;
using Xunit;

namespace Welnevel.Ted.Editor.Tests.Widgets
{
    // The calculators' public CalculateSnap and the segment snapping of FeatureSnapCalculator use
    // WPF's Point, Vector and Keyboard, which the test host lacks: the vertex snap is reached
    // through the map-coordinate step the public method hands on to.
    public class SnappingTests
    {
        private static IList<SnapPair> VertexSnap(MapPoint cursor, Envelope tolerance, params MapPoint[] snapPoints)
        {
            var calculator = RuntimeHelpers.GetUninitializedObject(typeof(VertexSnapCalculator));
            var calculateSnap = typeof(VertexSnapCalculator)
                .GetMethods(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly).Single(x => x.Name == "CalculateSnap");
            return (IList<SnapPair>)calculateSnap.Invoke(calculator, new object[] { cursor, tolerance, new List<TedFeatureLayer>(), snapPoints });
        }

        [Fact]
        public void VertexSnap_TakesTheNearestPointsWithinTheTolerance()
        {
            var tolerance = new Envelope(-5, -5, 5, 5);
            var pairs = VertexSnap(new MapPoint(0, 0), tolerance, new MapPoint(3, 0), new MapPoint(1, 1), new MapPoint(-1, -1), new MapPoint(9, 0));

            var pair = Assert.Single(pairs);
            Assert.Null(pair.Feature);
            Assert.Equal(new[] { new MapPoint(1, 1), new MapPoint(-1, -1) }, pair.GetAllVertices());
            Assert.Empty(new SnapResult(VertexSnap(new MapPoint(0, 0), tolerance, new MapPoint(6, 0))));

            // Right-click cycling wraps round, and a re-snap to the same candidates equals the
            // result the user has cycled, so SnapManager keeps that one.
            var result = new SnapResult(pairs.Concat(VertexSnap(new MapPoint(3, 3), tolerance, new MapPoint(3, 2.5))).ToList());
            result.SnapPair.SelectNextSnapVertex();
            Assert.True(result.SnapPair.IsSelectedLastVertex);
            Assert.Equal(new MapPoint(-1, -1), result.SnapPair.SnapVertex);
            result.SelectNextSnapPair();
            result.SelectNextSnapPair();
            Assert.Same(pair, result.SnapPair);
            Assert.Equal(new SnapResult(VertexSnap(new MapPoint(0, 0), tolerance, new MapPoint(1, 1), new MapPoint(-1, -1))
                .Concat(VertexSnap(new MapPoint(3, 3), tolerance, new MapPoint(3, 2.5))).ToList()), result);
        }
    }
}
