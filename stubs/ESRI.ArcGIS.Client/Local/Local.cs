// Stand-in for the ArcGIS Runtime SDK for WPF 10.x (ESRI.ArcGIS.Client.Local), written from this program's calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ESRI.ArcGIS.Client.FeatureService;
using ESRI.ArcGIS.Client.FeatureService.Symbols;
using ESRI.ArcGIS.Client.Tasks;
using Newtonsoft.Json.Linq;

namespace ESRI.ArcGIS.Client.Local
{
	public enum LocalServiceStatus { Stopped, Started, Ready }

	public class LocalServerException : Exception
	{
		public LocalServerException(string message) : base(message) { }
	}

	/// <summary>
	/// A feature service over a map package. The package format is not read: its feature classes come from
	/// the plain `&lt;package name&gt;.json` beside it, and saved edits are written back there.
	/// </summary>
	public class LocalFeatureService
	{
		private readonly JObject _package;

		private LocalFeatureService(string path, string jsonPath, JObject package)
		{
			Path = path;
			JsonPath = jsonPath;
			_package = package;
			FeatureClasses = package["layers"].Select(l => new LocalFeatureClass((JObject)l)).ToList();
		}

		internal string Path { get; }
		internal string JsonPath { get; }
		internal IList<LocalFeatureClass> FeatureClasses { get; }
		public LocalServiceStatus Status { get; private set; }
		public Exception Error { get; private set; }
		internal string Url => "local/" + System.IO.Path.GetFileNameWithoutExtension(Path) + "/FeatureServer";

		public static Task<LocalFeatureService> GetServiceAsync(string path, int maxRecords)
		{
			if (!File.Exists(path)) throw new LocalServerException($"Map package '{path}' was not found.");
			var jsonPath = System.IO.Path.ChangeExtension(path, ".json");
			var package = File.Exists(jsonPath) ? JObject.Parse(File.ReadAllText(jsonPath)) : null;
			if (!(package?["layers"] is JArray layers) || layers.Count == 0)
				throw new LocalServerException($"Map package '{path}' failed to start: No Layer or Table was initialized ({jsonPath} is missing or has no layer).");
			return Task.FromResult(new LocalFeatureService(path, jsonPath, package) { Status = LocalServiceStatus.Started });
		}

		public void Stop() => Status = LocalServiceStatus.Stopped;

		/// <summary>Writes the feature class's features back to the JSON file; returns why it could not, or null.</summary>
		internal Exception Save(LocalFeatureClass featureClass)
		{
			featureClass.WriteFeatures();
			try
			{
				File.WriteAllText(JsonPath, _package.ToString());
				return null;
			}
			catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
			{
				return e;
			}
		}
	}

	/// <summary>
	/// One feature class of a local feature service: the features that match its Where (`field=value`, or all),
	/// and a simple renderer with a plain symbol for its geometry type. Saved edits go to the service's class.
	/// </summary>
	public class ArcGISLocalFeatureLayer : FeatureLayer
	{
		private readonly string _layerName;
		// Each graphic of the layer and the class's feature it stands for.
		private readonly Dictionary<Graphic, Graphic> _stored = new Dictionary<Graphic, Graphic>();
		private LocalFeatureClass _featureClass;

		public ArcGISLocalFeatureLayer() { }

		public ArcGISLocalFeatureLayer(LocalFeatureService service, string layerName)
		{
			Service = service;
			_layerName = layerName;
			Url = service.Url + "/" + layerName;
		}

		public LocalFeatureService Service { get; set; }

		protected override Exception GetInitializationFailure()
		{
			if (Service == null) return new LocalServerException($"Layer '{DisplayName}' has no local feature service.");
			if (Service.Status != LocalServiceStatus.Started) return new LocalServerException($"Service '{Service.Path}' is {Service.Status}.");
			_featureClass = Service.FeatureClasses.FirstOrDefault(c => c.Name == _layerName);
			if (_featureClass == null) return new LocalServerException($"Feature class '{_layerName}' is not in {Service.JsonPath}.");

			LayerInfo = _featureClass.Info;
			Renderer = new SimpleRenderer
			{
				Symbol = LayerInfo.GeometryType == GeometryType.Polyline ? new SimpleLineSymbol()
					: LayerInfo.GeometryType == GeometryType.Polygon ? new SimpleFillSymbol()
					: (Symbols.Symbol)new SimpleMarkerSymbol()
			};
			var where = Where?.Split('=');
			foreach (var feature in _featureClass.Features.Where(f => where == null ||
				f.Attributes.TryGetValue(where[0].Trim(), out var v) && Convert.ToString(v, CultureInfo.InvariantCulture) == where[1].Trim()))
			{
				var graphic = new Graphic();
				LocalFeatureClass.Copy(feature, graphic);
				_stored.Add(graphic, feature);
				Graphics.Add(graphic);
			}
			return null;
		}

		protected override Exception GetSaveFailure() =>
			base.GetSaveFailure() ?? (Service.Status != LocalServiceStatus.Started ? new LocalServerException($"Service '{Service.Path}' is {Service.Status}.") : null);

		/// <summary>New graphics get their ids and join the class; removed ones leave it; the class is written back.</summary>
		protected override Exception StoreEdits(IList<Graphic> edited, IList<Graphic> removed)
		{
			foreach (var graphic in removed.Where(_stored.ContainsKey))
			{
				_featureClass.Features.Remove(_stored[graphic]);
				_stored.Remove(graphic);
			}
			foreach (var graphic in edited)
			{
				if (!_stored.TryGetValue(graphic, out var feature))
				{
					_featureClass.SetNewIds(graphic);
					_featureClass.Features.Add(feature = new Graphic());
					_stored.Add(graphic, feature);
				}
				LocalFeatureClass.Copy(graphic, feature);
			}
			return Service.Save(_featureClass);
		}
	}

	/// <summary>
	/// A feature class read from a package's JSON, in the form ArcGIS feature services use: name, geometryType,
	/// hasZ, objectIdField, globalIdField, fields and features. A feature read carries a value for each field.
	/// </summary>
	internal class LocalFeatureClass
	{
		private readonly JObject _json;

		public LocalFeatureClass(JObject json)
		{
			_json = json;
			Name = (string)json["name"];
			Info = new FeatureLayerInfo
			{
				GeometryType = ParseName<GeometryType>((string)json["geometryType"], "esriGeometry"),
				HasZ = (bool?)json["hasZ"] ?? false,
				ObjectIdField = (string)json["objectIdField"],
				GlobalIdField = (string)json["globalIdField"],
				Fields = (json["fields"] ?? new JArray()).Select(f => new Field
				{
					FieldName = (string)f["name"],
					Type = ParseName<Field.FieldType>((string)f["type"], "esriFieldType"),
					Editable = (bool?)f["editable"] ?? true,
					Nullable = (bool?)f["nullable"] ?? true,
					Length = (int?)f["length"] ?? 0
				}).ToList()
			};
			Features = (json["features"] ?? new JArray()).Select(Read).ToList();
		}

		public string Name { get; }
		public FeatureLayerInfo Info { get; }
		public List<Graphic> Features { get; }

		/// <summary>An object id one above the class's highest, and a new global id where the class has that field.</summary>
		public void SetNewIds(Graphic graphic)
		{
			var oid = Info.ObjectIdField;
			if (oid != null) graphic.Attributes[oid] = (Features.Max(f => f.Attributes.TryGetValue(oid, out var v) ? v as int? : null) ?? 0) + 1;
			if (Info.GlobalIdField != null) graphic.Attributes[Info.GlobalIdField] = Guid.NewGuid().ToString("B").ToUpperInvariant();
		}

		public void WriteFeatures() =>
			_json["features"] = new JArray(Features.Select(f => new JObject
			{
				["attributes"] = new JObject(Info.Fields.Select(x => new JProperty(x.FieldName, ToJson(f.Attributes.TryGetValue(x.FieldName, out var v) ? v : null)))),
				["geometry"] = f.Geometry == null ? null : Geometry.GeometryJson.Write(f.Geometry)
			}));

		public static void Copy(Graphic from, Graphic to)
		{
			to.Geometry = from.Geometry?.Clone();
			to.Attributes.Clear();
			foreach (var attribute in from.Attributes) to.Attributes.Add(attribute.Key, attribute.Value);
		}

		private Graphic Read(JToken feature)
		{
			var graphic = new Graphic { Geometry = feature["geometry"] is JObject geometry ? Geometry.GeometryJson.Parse(geometry) : null };
			foreach (var field in Info.Fields) graphic.Attributes.Add(field.FieldName, FromJson(feature["attributes"]?[field.FieldName], field.Type));
			return graphic;
		}

		/// <summary>Dates are milliseconds since 1970 (UTC), as in ArcGIS JSON; ids and GUIDs are strings.</summary>
		private static object FromJson(JToken value, Field.FieldType type)
		{
			if (value == null || value.Type == JTokenType.Null) return null;
			switch (type)
			{
				case Field.FieldType.SmallInteger: return (short)value;
				case Field.FieldType.Integer:
				case Field.FieldType.OID: return (int)value;
				case Field.FieldType.Single: return (float)value;
				case Field.FieldType.Double: return (double)value;
				case Field.FieldType.Date: return DateTimeOffset.FromUnixTimeMilliseconds((long)value).LocalDateTime;
				default: return (string)value;
			}
		}

		private static JToken ToJson(object value) =>
			value == null ? JValue.CreateNull()
			: value is DateTime date ? new DateTimeOffset(date).ToUnixTimeMilliseconds()
			: JToken.FromObject(value);

		private static T ParseName<T>(string name, string prefix) where T : struct =>
			(T)Enum.Parse(typeof(T), name.StartsWith(prefix) ? name.Substring(prefix.Length) : name, true);
	}
}
