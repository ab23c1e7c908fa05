// Stand-in for the ArcGIS Runtime SDK for WPF 10.x (ESRI.ArcGIS.Client.Geometry), written from this program's calls.
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace ESRI.ArcGIS.Client.Geometry
{
	/// <summary>Reads ArcGIS REST JSON geometries (point, multipoint, polyline, polygon, envelope) and writes the first four back.</summary>
	internal static class GeometryJson
	{
		public static Geometry Parse(string json) => Parse(JObject.Parse(json));

		public static Geometry Parse(JObject o)
		{
			var wkid = o["spatialReference"]?["wkid"];
			var sr = wkid == null ? null : new SpatialReference((int)wkid);
			Geometry g;
			if (o["rings"] != null) g = new Polygon { Rings = Parts(o["rings"], sr) };
			else if (o["paths"] != null) g = new Polyline { Paths = Parts(o["paths"], sr) };
			else if (o["points"] != null) g = new MultiPoint { Points = Points(o["points"], sr) };
			else if (o["xmin"] != null) g = new Envelope((double)o["xmin"], (double)o["ymin"], (double)o["xmax"], (double)o["ymax"]);
			else if (o["x"] != null) g = new MapPoint((double)o["x"], (double)o["y"]) { Z = (double?)o["z"] ?? double.NaN };
			else throw new ArgumentException("Unknown geometry JSON: " + o);
			g.SpatialReference = sr;
			return g;
		}

		/// <summary>The JSON that Parse reads back as the same geometry; Z is written where it is not NaN.</summary>
		public static JObject Write(Geometry g)
		{
			var o = g switch
			{
				Polygon p => new JObject { ["rings"] = new JArray(p.Rings.Select(Coordinates)) },
				Polyline l => new JObject { ["paths"] = new JArray(l.Paths.Select(Coordinates)) },
				MultiPoint m => new JObject { ["points"] = Coordinates(m.Points) },
				_ => Point((MapPoint)g)
			};
			if (g.SpatialReference != null) o["spatialReference"] = new JObject { ["wkid"] = g.SpatialReference.Wkid };
			return o;
		}

		private static JObject Point(MapPoint p)
		{
			var o = new JObject { ["x"] = p.X, ["y"] = p.Y };
			if (!double.IsNaN(p.Z)) o["z"] = p.Z;
			return o;
		}

		private static JArray Coordinates(PointCollection points) =>
			new JArray(points.Select(p => double.IsNaN(p.Z) ? new JArray(p.X, p.Y) : new JArray(p.X, p.Y, p.Z)));

		private static ObservableCollection<PointCollection> Parts(JToken parts, SpatialReference sr) =>
			new ObservableCollection<PointCollection>(((JArray)parts).Select(p => Points(p, sr)));

		private static PointCollection Points(JToken points, SpatialReference sr) =>
			new PointCollection(((JArray)points).Select(c => new MapPoint((double)c[0], (double)c[1], c.Count() > 2 ? (double)c[2] : double.NaN, sr)));
	}
}
