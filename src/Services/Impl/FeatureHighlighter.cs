/*
 * Draws highlight graphics for features and geometries on the map control's drawing layer, either
 * persistently or as timed flashes. Persistent highlights are recorded in two dictionaries, one
 * keyed by feature and one by geometry, so each key is drawn once and can be removed later;
 * RemoveAllHighlights clears both. Flashing creates new graphics on each call, adds and removes
 * them repeatedly, and never records them. Highlight symbols use the user's highlight colour, and
 * for lines and polygons they keep the width of the feature's own symbol when it has one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;
using ESRI.ArcGIS.Client.Geometry;
using Geometry = ESRI.ArcGIS.Client.Geometry.Geometry;
using ESRI.ArcGIS.Client.Symbols;
using Welnevel.Ted.Editor.Managers.Projects;
using Welnevel.Ted.Editor.Services.API;
using Welnevel.Ted.Editor.Settings;
using Welnevel.Ted.Editor.Widgets.MapWindow;
using Graphic = ESRI.ArcGIS.Client.Graphic;

namespace Welnevel.Ted.Editor.Services.Impl
{
  public class FeatureHighlighter : IFeatureHighlighter 
  {
    private readonly IDictionary<TedFeature, Graphic> _highlightGraphics;
    private readonly IDictionary<Geometry, Graphic> _highlightGraphicsForGeometries;
    private readonly IMapControl _mapControl;

    public FeatureHighlighter(IMapControl mapControl)
    {
      _mapControl = mapControl;
      _highlightGraphics = new Dictionary<TedFeature, Graphic>();
      _highlightGraphicsForGeometries = new Dictionary<Geometry, Graphic>();
    }

    public void HighlightFeature(TedFeature feature)
    {
      // A feature that is already highlighted is skipped, so repeated calls add no second graphic;
      // the dictionary's key comparison decides what counts as the same feature.
      if (_highlightGraphics.ContainsKey(feature))
        return;

      var highlightGraphic = GetHighlightGraphic(feature);
      _mapControl.DrawingLayer.Graphics.Add(highlightGraphic);

      _highlightGraphics.Add(feature, highlightGraphic);
    }

    public void HighlightGeometry(Geometry geometry, Symbol symbol)
    {
      if (_highlightGraphicsForGeometries.ContainsKey(geometry))
        return;

      var highlightGraphic = new Graphic {Geometry = geometry, Symbol = symbol};
      _mapControl.DrawingLayer.Graphics.Add(highlightGraphic);

      _highlightGraphicsForGeometries.Add(geometry, highlightGraphic);
    }

    public void RemoveAllHighlights()
    {
      foreach (var highlightGraphic in _highlightGraphics.Values)
        _mapControl.DrawingLayer.Graphics.Remove(highlightGraphic);

      foreach (var highlightGraphic in _highlightGraphicsForGeometries.Values)
        _mapControl.DrawingLayer.Graphics.Remove(highlightGraphic);

      _highlightGraphics.Clear();
      _highlightGraphicsForGeometries.Clear();
    }

    public void RemoveHighlight(Geometry geometry)
    {
      // A null geometry, or one not highlighted through HighlightGeometry, is ignored; feature
      // highlights are removed only by RemoveAllHighlights.
      if (geometry != null && _highlightGraphicsForGeometries.ContainsKey(geometry))
      {
        _mapControl.DrawingLayer.Graphics.Remove(_highlightGraphicsForGeometries[geometry]);
        _highlightGraphicsForGeometries.Remove(geometry);
      }
    }

    public async Task FlashFeature(TedFeature feature, CancellationToken cancellationToken, int flashInterval = 300, int flashCount = 2)
    {
      await FlashFeatures(new[] {feature}, cancellationToken, flashInterval, flashCount);
    }

    public async Task FlashFeatures(IList<TedFeature> features, CancellationToken cancellationToken, int flashInterval = 300, int flashCount = 2)
    {
      // Each flash builds new highlight graphics, separate from any persistent highlight of the
      // same feature.
      var highlightGraphics = features.Select(GetHighlightGraphic).ToList();
      await FlashGraphics(highlightGraphics, cancellationToken, flashInterval, flashCount);
    }


    public async Task FlashGeometry(Geometry geometry, Symbol symbol, CancellationToken cancellationToken, int flashInterval = 300, int flashCount = 2)
    {
      await FlashGraphics(new[] { new Graphic { Geometry = geometry, Symbol = symbol } }, cancellationToken, flashInterval, flashCount);
    }

    public async Task FlashGraphics(IList<Graphic> graphics, CancellationToken cancellationToken, int flashInterval = 300, int flashCount = 2)
    {
      // If the token is already cancelled, the method returns before anything is drawn.
      if (cancellationToken.IsCancellationRequested)
        return;

      var graphicsLayer = _mapControl.DrawingLayer;

      // Graphics that have a symbol are flashed as given. Graphics without one are replaced by
      // highlight graphics built from their geometry and are placed after the ones that have a
      // symbol.
      var flashGraphics = graphics.Where(x => x.Symbol != null).ToList();
      flashGraphics.AddRange(graphics.Where(x => x.Symbol == null).Select(GetHighlightGraphic));
      try
      {
        // With the defaults of 300 ms and two flashes, the graphics show for 300 ms, hide for 300
        // ms and show for another 300 ms, about 900 ms in all; no pause follows the last flash.
        for (var i = 0; i < flashCount; i++)
        {
          foreach (var flashGraphic in flashGraphics)
          {
            graphicsLayer.Graphics.Add(flashGraphic);
          }

          await Task.Delay(flashInterval, cancellationToken);
          foreach (var flashGraphic in flashGraphics)
          {
            graphicsLayer.Graphics.Remove(flashGraphic);
          }

          if (i != flashCount - 1)
          {
            await Task.Delay(flashInterval, cancellationToken);
          }
        }
      }
      catch (TaskCanceledException)
      {
        // Cancellation during either delay lands here, and every flash graphic is removed so none
        // stay drawn.
        foreach (var flashGraphic in flashGraphics)
        {
          graphicsLayer.Graphics.Remove(flashGraphic);
        }
      }
    }

    private Graphic GetHighlightGraphic(TedFeature feature)
    {
      Geometry geometry = feature.Geometry;
      var textFeature = feature as TedTextFeature;
      if (textFeature != null)
      {
        // Text features are highlighted by their bounding rectangle instead of their own geometry.
        geometry = textFeature.BoundingRectangle;
      }
      return new Graphic { Symbol = GetFeatureHighlightSymbol(geometry, feature.Symbol), Geometry = geometry };
   }

    private Graphic GetHighlightGraphic(Graphic feature)
    {
      return new Graphic { Symbol = GetFeatureHighlightSymbol(feature.Geometry, feature.Symbol), Geometry = feature.Geometry };
    }

    private Symbol GetFeatureHighlightSymbol(Geometry geometry, Symbol symbol)
    {
      var color = UserPreferences.UserSymbolSettings.FeatureHighlightColor;

      if (geometry is Polyline)
      {
        // The highlight keeps the width of the feature's line symbol, or uses 2.0 when the symbol
        // is missing or is not a line symbol.
        double? defaultWidth = (symbol as LineSymbol)?.Width;
        return GetSymbolForGeometry(geometry, color, defaultWidth);
      }

      if (geometry is Polygon)
      {
        double? defaultWidth = (symbol as FillSymbol)?.BorderThickness;
        return GetSymbolForGeometry(geometry, color, defaultWidth);
      }

      return GetSymbolForGeometry(geometry, color);
    }

    private static Symbol GetSymbolForGeometry(Geometry geometry, Color color, double? defaultWidth = null)
    {
      if (geometry is MapPoint)
      {
        return new SimpleMarkerSymbol { Color = new SolidColorBrush(color), Style = SimpleMarkerSymbol.SimpleMarkerStyle.Circle };
      }
      
      if (geometry is Polyline)
      {
        return new SimpleLineSymbol(color, defaultWidth ?? 2.0);
      }

      if (geometry is Polygon)
      {
        // Polygons get a border in the highlight colour and a fill of the same colour at 30
        // percent opacity.
        return new SimpleFillSymbol
        {
          BorderBrush = new SolidColorBrush(color),
          BorderThickness = defaultWidth ?? 2.0,
          Fill = new SolidColorBrush(color) { Opacity = 0.3 }
        };
      }
      
      // Any geometry other than a point, polyline or polygon throws NotSupportedException naming
      // its type.
      throw new NotSupportedException($"Je třeba doplnit získávání symbolu pro typ geometrie { geometry.GetType()}!");
    }
  }
}
