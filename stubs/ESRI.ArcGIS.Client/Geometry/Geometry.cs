// Stand-in for the ArcGIS Runtime SDK for WPF 10.x (ESRI.ArcGIS.Client.Geometry), written from this program's calls.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace ESRI.ArcGIS.Client.Geometry
{
	public class SpatialReference
	{
		public SpatialReference(int wkid) { Wkid = wkid; }
		public int Wkid { get; }
	}

	public abstract class Geometry
	{
		public SpatialReference SpatialReference { get; set; }

		/// <summary>Bounding box of all vertices; null when there are none.</summary>
		public abstract Envelope Extent { get; }

		/// <summary>Deep copy: vertices are copied too.</summary>
		public abstract Geometry Clone();

		public static Geometry Clone(Geometry geometry) => geometry?.Clone();

		public static Geometry FromJson(string json) => GeometryJson.Parse(json);

		internal static Envelope ExtentOf(IEnumerable<MapPoint> points, SpatialReference sr)
		{
			var list = points.ToList();
			if (list.Count == 0) return null;
			return new Envelope(list.Min(p => p.X), list.Min(p => p.Y), list.Max(p => p.X), list.Max(p => p.Y)) { SpatialReference = sr };
		}

		internal static ObservableCollection<PointCollection> CloneParts(IEnumerable<PointCollection> parts) =>
			new ObservableCollection<PointCollection>(parts.Select(p => new PointCollection(p.Select(x => (MapPoint)x.Clone()))));
	}

	/// <summary>A point; equal to another point with the same X and Y (no == overload).</summary>
	public class MapPoint : Geometry
	{
		public MapPoint(double x, double y) { X = x; Y = y; }
		public MapPoint(double x, double y, SpatialReference spatialReference) : this(x, y) { SpatialReference = spatialReference; }
		public MapPoint(double x, double y, double z, SpatialReference spatialReference) : this(x, y, spatialReference) { Z = z; }
		public MapPoint(double x, double y, double z, double m) : this(x, y) { Z = z; M = m; }

		public double X { get; set; }
		public double Y { get; set; }
		public double Z { get; set; } = double.NaN;
		internal double M { get; set; } = double.NaN;

		/// <summary>False drops the height (Z becomes NaN).</summary>
		public bool HasZ
		{
			get => !double.IsNaN(Z);
			set { if (!value) Z = double.NaN; else if (double.IsNaN(Z)) Z = 0; }
		}

		public override Envelope Extent => new Envelope(X, Y, X, Y) { SpatialReference = SpatialReference };

		public override Geometry Clone() => new MapPoint(X, Y, Z, M) { SpatialReference = SpatialReference };

		public override bool Equals(object obj) => obj is MapPoint p && X.Equals(p.X) && Y.Equals(p.Y);

		public override int GetHashCode() => HashCode.Combine(X, Y);

		public override string ToString() => $"{X}, {Y}";
	}

	public class PointCollection : ObservableCollection<MapPoint>
	{
		public PointCollection() { }
		public PointCollection(IEnumerable<MapPoint> points) : base(points) { }

		public void AddRange(IEnumerable<MapPoint> points)
		{
			foreach (var p in points.ToList()) Add(p);
		}
	}

	public class MultiPoint : Geometry
	{
		/// <summary>
		/// Points is internal in this stub, so code outside it cannot read or fill a multipoint's
		/// vertices. The SDK's MultiPoint exposes Points publicly.
		/// </summary>
		internal PointCollection Points { get; set; } = new PointCollection();
		public override Envelope Extent => ExtentOf(Points, SpatialReference);
		public override Geometry Clone() =>
			new MultiPoint { SpatialReference = SpatialReference, Points = new PointCollection(Points.Select(p => (MapPoint)p.Clone())) };
	}

	public class Polyline : Geometry
	{
		public ObservableCollection<PointCollection> Paths { get; set; } = new ObservableCollection<PointCollection>();
		public override Envelope Extent => ExtentOf(Paths.SelectMany(p => p), SpatialReference);
		public override Geometry Clone() => new Polyline { SpatialReference = SpatialReference, Paths = CloneParts(Paths) };
	}

	public class Polygon : Geometry
	{
		public ObservableCollection<PointCollection> Rings { get; set; } = new ObservableCollection<PointCollection>();
		public override Envelope Extent => ExtentOf(Rings.SelectMany(p => p), SpatialReference);
		public override Geometry Clone() => new Polygon { SpatialReference = SpatialReference, Rings = CloneParts(Rings) };
	}

	/// <summary>Axis-aligned box; the parameterless one is empty (all bounds NaN).</summary>
	public class Envelope : Geometry
	{
		public Envelope() { XMin = YMin = XMax = YMax = double.NaN; }

		public Envelope(double xmin, double ymin, double xmax, double ymax)
		{
			XMin = xmin; YMin = ymin; XMax = xmax; YMax = ymax;
		}

		public Envelope(MapPoint p1, MapPoint p2)
			: this(Math.Min(p1.X, p2.X), Math.Min(p1.Y, p2.Y), Math.Max(p1.X, p2.X), Math.Max(p1.Y, p2.Y))
		{
			SpatialReference = p1.SpatialReference ?? p2.SpatialReference;
		}

		public double XMin { get; set; }
		public double YMin { get; set; }
		public double XMax { get; set; }
		public double YMax { get; set; }
		/// <summary>
		/// Width and Height are internal here, but the SDK's Envelope offers both publicly. They
		/// are the plain differences XMax minus XMin and YMax minus YMin, so an empty box gives NaN
		/// and inverted bounds give a negative value.
		/// </summary>
		internal double Width => XMax - XMin;
		internal double Height => YMax - YMin;

		private bool IsEmpty => double.IsNaN(XMin) || double.IsNaN(YMin) || double.IsNaN(XMax) || double.IsNaN(YMax);

		/// <summary>
		/// GetCenter is internal in this stub, but the SDK's Envelope exposes it publicly. It
		/// returns the midpoint with the box's spatial reference: bounds 0, 0, 4, 2 give the point
		/// 2, 1.
		/// </summary>
		internal MapPoint GetCenter() => new MapPoint((XMin + XMax) / 2, (YMin + YMax) / 2, SpatialReference);

		public override Envelope Extent => (Envelope)Clone();

		public override Geometry Clone() => new Envelope(XMin, YMin, XMax, YMax) { SpatialReference = SpatialReference };

		/// <summary>Inclusive: touching and zero-size boxes intersect; an empty box intersects nothing.</summary>
		public bool Intersects(Envelope other) =>
			other != null && !IsEmpty && !other.IsEmpty &&
			XMin <= other.XMax && other.XMin <= XMax && YMin <= other.YMax && other.YMin <= YMax;

		/// <summary>The common box, or null when the boxes do not meet.</summary>
		public Envelope Intersection(Envelope other)
		{
			if (!Intersects(other)) return null;
			return new Envelope(Math.Max(XMin, other.XMin), Math.Max(YMin, other.YMin), Math.Min(XMax, other.XMax), Math.Min(YMax, other.YMax))
				{ SpatialReference = SpatialReference };
		}

		/// <summary>A new box covering both; an empty or null box adds nothing.</summary>
		public Envelope Union(Envelope other)
		{
			if (other == null || other.IsEmpty) return (Envelope)Clone();
			if (IsEmpty) return (Envelope)other.Clone();
			return new Envelope(Math.Min(XMin, other.XMin), Math.Min(YMin, other.YMin), Math.Max(XMax, other.XMax), Math.Max(YMax, other.YMax))
				{ SpatialReference = SpatialReference ?? other.SpatialReference };
		}

		/// <summary>A new box with width and height scaled by the factor about the centre.</summary>
		public Envelope Expand(double factor)
		{
			double cx = (XMin + XMax) / 2, cy = (YMin + YMax) / 2, hw = Width * factor / 2, hh = Height * factor / 2;
			return new Envelope(cx - hw, cy - hh, cx + hw, cy + hh) { SpatialReference = SpatialReference };
		}

		public override bool Equals(object obj) =>
			obj is Envelope e && XMin.Equals(e.XMin) && YMin.Equals(e.YMin) && XMax.Equals(e.XMax) && YMax.Equals(e.YMax);

		public override int GetHashCode() => HashCode.Combine(XMin, YMin, XMax, YMax);
	}
}
