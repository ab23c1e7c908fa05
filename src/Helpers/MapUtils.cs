/*
 * Builds highlight symbols in a given colour for features or bare geometries. For lines and
 * polygons the width is taken from the feature's current symbol, and 2 is used when none is found.
 */
using ESRI.ArcGIS.Client.Geometry;
using Geometry = ESRI.ArcGIS.Client.Geometry.Geometry;
using ESRI.ArcGIS.Client.Symbols;
using Welnevel.Ted.Editor.Managers.Projects;
using System;
using System.Windows.Media;

namespace Welnevel.Ted.Editor.Helpers
{
	public static class MapUtils
	{
		public static Symbol GetSymbolForFeature(TedFeature feature, Color color)
		{
			Geometry geometry = feature.Geometry;
			
			if (geometry is Polyline)
			{
				// A symbol that is not a LineSymbol makes this cast throw. A null symbol gives a
				// null width, so the default is used.
				LineSymbol lineSymbol = (LineSymbol) feature.Symbol;
				double? width = lineSymbol?.Width;

				return GetSymbolForGeometry(geometry, color, width);
			}

			if (geometry is Polygon)
			{
				FillSymbol fillSymbol = (FillSymbol) feature.Symbol;
				double? width = fillSymbol?.BorderThickness;

				return GetSymbolForGeometry(geometry, color, width);
			}

			return GetSymbolForGeometry(feature.Geometry, color);
		}
		
		/// <summary>
		/// Points get a circle marker, lines a solid line, and polygons a coloured border with a
		/// transparent fill. Any other geometry type throws.
		/// </summary>
		public static Symbol GetSymbolForGeometry(Geometry geometry, Color color, double? defaultWidth = null)
		{
			if (geometry is MapPoint)
			{
				return new SimpleMarkerSymbol() {Color = new SolidColorBrush(color), Style = SimpleMarkerSymbol.SimpleMarkerStyle.Circle};
			}

			if (geometry is Polyline)
			{
				return new SimpleLineSymbol(color, defaultWidth ?? 2);
			}

			if (geometry is Polygon)
			{
				return new SimpleFillSymbol() {BorderBrush = new SolidColorBrush(color), BorderThickness = defaultWidth ?? 2, Fill = Brushes.Transparent};
			}

			throw new NotSupportedException($"Je třeba doplnit získávání symbolu pro typ geometrie {geometry.GetType()}!");
		}
	}
}
