using System;
using System.Collections.ObjectModel;
using ESRI.ArcGIS.Client.Geometry;
using Welnevel.Ted.Editor.Helpers;
using Xunit;

namespace Welnevel.Ted.Editor.Tests.Helpers
{
    // Only the overloads on plain doubles: the Point/Vector ones need WPF's WindowsBase, which
    // the Linux test host does not have.
    public class GeometryUtilsTests
    {
        [Fact]
        public void Distances_PointToPointAndPerpendicularToLine()
        {
            Assert.Equal(5, GeometryUtils.CalculateVertexDistance(1, 1, 4, 5), 9);
            // The line through (0,0) and (0,1) is 1*x + 0*y = 0 (a = y2 - y1, b = x1 - x2).
            Assert.Equal(3, GeometryUtils.CalculateVertexToLineDistance(-3, 5, Tuple.Create(1.0, 0.0, 0.0)), 9);
            // Through (0,2) and (2,0): 2x + 2y = 4; (2,2) lies sqrt(2) away.
            Assert.Equal(Math.Sqrt(2), GeometryUtils.CalculateVertexToLineDistance(2, 2, Tuple.Create(2.0, 2.0, 4.0)), 9);
        }

        // FreeEndsValidationTool skips closed lines whole; each path must end where it starts.
        [Fact]
        public void IsPolylineClosed_OnlyWhenEveryPathEndsWhereItStarts()
        {
            PointCollection Path(params double[] xy) => new PointCollection { new MapPoint(xy[0], xy[1]), new MapPoint(xy[2], xy[3]), new MapPoint(xy[4], xy[5]), new MapPoint(xy[6], xy[7]) };
            Polyline Line(params PointCollection[] paths) => new Polyline { Paths = new ObservableCollection<PointCollection>(paths) };

            Assert.True(GeometryUtils.IsPolylineClosed(Line(Path(0, 0, 5, 0, 5, 5, 0.005, 0))));
            Assert.False(GeometryUtils.IsPolylineClosed(Line(Path(0, 0, 5, 0, 5, 5, 0.02, 0))));
            Assert.False(GeometryUtils.IsPolylineClosed(Line(Path(0, 0, 5, 0, 5, 5, 0, 0), Path(9, 9, 8, 8, 7, 7, 6, 6))));
            Assert.False(GeometryUtils.IsPolylineClosed(Line()));
        }
    }
}
