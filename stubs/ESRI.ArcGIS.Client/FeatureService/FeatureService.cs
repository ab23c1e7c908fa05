// Stand-in for the ArcGIS Runtime SDK for WPF 10.x (ESRI.ArcGIS.Client.FeatureService), written from this program's calls.
using System.Collections.Generic;
using ESRI.ArcGIS.Client.Tasks;

namespace ESRI.ArcGIS.Client.FeatureService
{
	/// <summary>What a feature service tells of its layer.</summary>
	public class FeatureLayerInfo
	{
		public List<Field> Fields { get; set; } = new List<Field>();
		public string ObjectIdField { get; set; }
		public string GlobalIdField { get; set; }
		public string TypeIdField { get; set; }
		public bool HasZ { get; set; }
		public GeometryType GeometryType { get; set; }
		public IDictionary<object, FeatureType> FeatureTypes { get; set; } = new Dictionary<object, FeatureType>();
		public IDictionary<string, FeatureTemplate> Templates { get; set; } = new Dictionary<string, FeatureTemplate>();
	}

	public class FeatureType
	{
		public IDictionary<string, FeatureTemplate> Templates { get; set; } = new Dictionary<string, FeatureTemplate>();
	}

	public class FeatureTemplate
	{
		public IDictionary<string, object> PrototypeAttributes { get; set; } = new Dictionary<string, object>();
	}

	public abstract class Domain { }

	public class CodedValueDomain : Domain
	{
		public IDictionary<object, string> CodedValues { get; set; } = new Dictionary<object, string>();
	}
}
