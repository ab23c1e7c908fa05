// Stand-in for the ArcGIS Runtime SDK for WPF 10.x (ESRI.ArcGIS.Client.FeatureService.Symbols), written from this program's calls.
using System.Windows.Media;
using ESRI.ArcGIS.Client.Symbols;

namespace ESRI.ArcGIS.Client.FeatureService.Symbols
{
	/// <summary>The service's marker: a sibling of Symbols.SimpleMarkerSymbol, with an outline.</summary>
	public class SimpleMarkerSymbol : MarkerSymbol
	{
		public Brush Color { get => Get<Brush>(); set => Set(value); }
		public Brush OutlineColor { get => Get<Brush>(); set => Set(value); }
		public double OutlineThickness { get => Get<double>(); set => Set(value); }
		public double Size { get => Get(10.0); set => Set(value); }
	}

	public class SimpleLineSymbol : LineSymbol { }

	public class SimpleFillSymbol : FillSymbol { }

	public class PictureMarkerSymbol : MarkerSymbol
	{
		public double Width { get => Get<double>(); set => Set(value); }
		public double Height { get => Get<double>(); set => Set(value); }
	}
}
