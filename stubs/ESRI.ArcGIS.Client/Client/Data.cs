// Stand-in for the ArcGIS Runtime SDK for WPF 10.x (ESRI.ArcGIS.Client), written from this program's calls.
using System;
using System.Collections.ObjectModel;
using ESRI.ArcGIS.Client.FeatureService;
using ESRI.ArcGIS.Client.Symbols;

namespace ESRI.ArcGIS.Client
{
	public class Field
	{
		public enum FieldType
		{
			SmallInteger, Integer, Single, Double, String, Date, OID, Geometry, Blob, Raster, Guid, GlobalID, XML, GeoRaster
		}

		public string FieldName { get; set; }
		public FieldType Type { get; set; }
		public bool Nullable { get; set; } = true;
		public bool Editable { get; set; } = true;
		public int Length { get; set; }
		public Domain Domain { get; set; }
	}

	/// <summary>Renderers are data: the map draws nothing.</summary>
	public interface IRenderer { }

	public class SimpleRenderer : IRenderer
	{
		public Symbol Symbol { get; set; }
	}

	public class ClassBreakInfo
	{
		public double MinimumValue { get; set; }
		public double MaximumValue { get; set; }
		public Symbol Symbol { get; set; }
		public string Label { get; set; }
	}

	public class ClassBreaksRenderer : IRenderer
	{
		public string Field { get; set; }
		public ObservableCollection<ClassBreakInfo> Classes { get; } = new ObservableCollection<ClassBreakInfo>();
		public Symbol DefaultSymbol { get; set; }
	}

	public class UniqueValueInfo
	{
		public object Value { get; set; }
		public Symbol Symbol { get; set; }
	}

	public class UniqueValueRenderer : IRenderer
	{
		public ObservableCollection<UniqueValueInfo> Infos { get; } = new ObservableCollection<UniqueValueInfo>();
		public Symbol DefaultSymbol { get; set; }
	}

	/// <summary>Tokens for secured services. No token service is reached here.</summary>
	public class IdentityManager
	{
		public delegate void ChallengeDelegate(string url, Action<Credential, Exception> callback, GenerateTokenOptions options);

		public class Credential { }

		public class GenerateTokenOptions { }

		public static IdentityManager Current { get; } = new IdentityManager();

		public ChallengeDelegate ChallengeMethod { get; set; }

		/// <summary>
		/// Each call passes a null credential and a NotSupportedException to the callback straight
		/// away, on the caller's thread. The SDK instead asks the service at the URL for a token
		/// and can return a credential.
		/// </summary>
		public void GenerateCredentialAsync(string url, string userName, string password, Action<Credential, Exception> callback, GenerateTokenOptions generateTokenOptions = null) =>
			callback(null, new NotSupportedException($"No token service can be reached for '{url}'."));
	}
}
