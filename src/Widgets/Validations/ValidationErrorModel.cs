/*
 * Tree item for one validation result that also draws that result on the map's drawing layer.
 * Setting IsVisible to true adds markers unless the result is resolved: the errored feature's
 * geometry in the error colour plus a glyph at each detail coordinate. Setting it to false removes
 * them. The item listens to the result DTO, so changes in warning or resolved state refresh the
 * parent layer's counts and redraw or clear the markers while visible. GetExtent supplies the area
 * to zoom to, and GetFlashMarkers builds highlight-coloured copies that are handed to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using DevExpress.Mvvm;
using ESRI.ArcGIS.Client;
using ESRI.ArcGIS.Client.Geometry;
using ESRI.ArcGIS.Client.Symbols;
using Welnevel.Ted.Common.Models;
using Welnevel.Ted.Editor.Helpers;
using Welnevel.Ted.Editor.Managers.Projects;
using static Welnevel.Ted.Editor.Settings.UserPreferences;
using Welnevel.Ted.Editor.Widgets.MapWindow;

namespace Welnevel.Ted.Editor.Widgets.Validations
{
  public class ValidationErrorModel : ValidationErrorItemModel
  {
    /// <summary>
    /// Three states; setting it to null changes nothing on the map.
    /// </summary>
    private bool? _isVisible;

    /// <summary>
    /// The graphics this item has added to the drawing layer. Null or empty means none are shown.
    /// </summary>
    private IList<Graphic> _markers;
    private IList<Graphic> _flashMarkers;

    private readonly ValidationErrorLayerModel _parentLayer;
    private readonly IMapControl _mapControl;
    private readonly TedFeature _erroredFeature;

    private bool _disposed;

    public ValidationResultDTO ErrorDetail { get; private set; }

    /// <summary>
    /// Hiding always removes markers, while showing is skipped for a resolved result.
    /// </summary>
    public override bool? IsVisible
    {
      get { return _isVisible; }
      set
      {
        if (_isVisible == value)
        {
          return;
        }

        _isVisible = value;
        RaisePropertyChanged(() => IsVisible);

        if (value != null)
        {
          if (!value.Value || !ErrorDetail.IsResolved)
          {
            ShowHideErrorInMap(value.Value);
          }
        }
      }
    }

    /// <summary>
    /// parentLayer is required because count changes are raised on it. mapControl is not checked
    /// and is used only when markers are drawn.
    /// </summary>
    public ValidationErrorModel(ValidationResultDTO error, TedFeature erroredFeature, ValidationErrorLayerModel parentLayer, ValidationErrorFeatureModel parentFeature, IMapControl mapControl)
      : base(error.Description, parentFeature)
    {
      if (parentLayer == null)
      {
        throw new ArgumentNullException("parentLayer");
      }

      _parentLayer = parentLayer;
      _mapControl = mapControl;
      _erroredFeature = erroredFeature;
      ErrorDetail = error;
      ErrorDetail.PropertyChanged += Error_PropertyChanged;
    }

    /// <summary>
    /// Builds the same shapes as CreateErrorMarkers, but the feature graphic has no symbol and the
    /// glyph uses the highlight colour. Nothing is added to the map here; the returned list belongs
    /// to the caller.
    /// </summary>
    public IList<Graphic> GetFlashMarkers()
    {
      int pointSize = UserSymbolSettings.ErrorCircleSize;

      // The offsets shift the glyph by roughly half its size so it is centred on the point. For
      // size 30, OffsetX = 15 - 2 = 13 and OffsetY = 15; for size 10, OffsetX = 5 - 1 = 4.
      TextSymbol textSymbol = new TextSymbol() {
        FontFamily = new FontFamily("FontAwesome"),
        Text = "\uF1DB",
        FontSize = pointSize,
        Foreground = new SolidColorBrush(UserSymbolSettings.FeatureHighlightColor),
        OffsetX = (pointSize / 2d) - (pointSize <= 15 ? 1d : pointSize / 15d),
        OffsetY = pointSize / 2d
      };

      List<Graphic> markers = new List<Graphic>();

      if (_erroredFeature != null)
      {
        markers.Add(new Graphic() { Geometry = _erroredFeature.Geometry });
      }

      // Null Details is treated as an empty list.
      foreach (ValidationResultDetailDTO detail in ErrorDetail.Details ?? Enumerable.Empty<ValidationResultDetailDTO>())
      {
        Graphic pt = new Graphic() {
          Geometry = new MapPoint(detail.X, detail.Y),
          Symbol = textSymbol,
        };
        markers.Add(pt);
      }

      return markers;
    }

    /// <summary>
    /// Either state change recomputes all four unresolved counts on the parent. Only an IsResolved
    /// change redraws, and only while IsVisible is true.
    /// </summary>
    private void Error_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      if (e.PropertyName == BindableBase.GetPropertyName(() => ErrorDetail.IsWarning) ||
          e.PropertyName == BindableBase.GetPropertyName(() => ErrorDetail.IsResolved))
      {
        _parentLayer.RaiseGroupPropertyChanged(() => _parentLayer.UnresolvedErrorsCount);
        _parentLayer.RaiseGroupPropertyChanged(() => _parentLayer.UnresolvedErrorsWithoutWarningsCount);

        _parentLayer.RaiseGroupPropertyChanged(() => _parentLayer.UnresolvedErrorsWithoutLocalCount);
        _parentLayer.RaiseGroupPropertyChanged(() => _parentLayer.UnresolvedErrorsWithoutWarningsAndLocalCount);

        if (IsVisible == true && e.PropertyName == BindableBase.GetPropertyName(() => ErrorDetail.IsResolved))
        {
          ShowHideErrorInMap(!ErrorDetail.IsResolved);
        }
      }
    }

    /// <summary>
    /// Showing does nothing while markers already exist. Hiding removes each graphic and empties
    /// the list but keeps it, so the next show rebuilds the markers.
    /// </summary>
    private void ShowHideErrorInMap(bool show)
    {
      if (show)
      {
        if (_markers != null && _markers.Any())
        {
          return;
        }

        _markers = CreateErrorMarkers();
        foreach (Graphic marker in _markers)
        {
          _mapControl.DrawingLayer.Graphics.Add(marker);
        }
      }
      else
      {
        if (_markers == null)
        {
          return;
        }

        foreach (Graphic marker in _markers)
        {
          _mapControl.DrawingLayer.Graphics.Remove(marker);
        }
        _markers.Clear();
      }
    }

    private IList<Graphic> CreateErrorMarkers()
    {
      Color color = UserSymbolSettings.ErrorColor;
      int pointSize = UserSymbolSettings.ErrorCircleSize;

      TextSymbol textSymbol = new TextSymbol() {
        FontFamily = new FontFamily("FontAwesome"),
        Text = "\uF1DB",
        FontSize = pointSize,
        Foreground = new SolidColorBrush(color),
        OffsetX = (pointSize / 2d) - (pointSize <= 15 ? 1d : pointSize / 15d),
        OffsetY = pointSize / 2d
      };

      List<Graphic> markers = new List<Graphic>();

      if (_erroredFeature != null)
      {
        // The feature's symbol comes from MapUtils in the error colour, so its geometry type
        // decides the shape drawn.
        markers.Add(new Graphic() { Geometry = _erroredFeature.Geometry, Symbol = MapUtils.GetSymbolForFeature(_erroredFeature, color) });
      }

      foreach (ValidationResultDetailDTO detail in ErrorDetail.Details ?? Enumerable.Empty<ValidationResultDetailDTO>())
      {
        Graphic pt = new Graphic() {
          Geometry = new MapPoint(detail.X, detail.Y),
          Symbol = textSymbol,
        };
        markers.Add(pt);
      }

      return markers;
    }

    /// <summary>
    /// Returns a square envelope of side size centred on the given point.
    /// </summary>
    private Envelope CreateSquare(double centerX, double centerY, double size)
    {
      MapPoint leftBottom = new MapPoint(centerX - (size / 2d), centerY - (size / 2d));
      MapPoint rightTop = new MapPoint(centerX + (size / 2d), centerY + (size / 2d));
      return new Envelope(leftBottom, rightTop);
    }

    /// <summary>
    /// Returns an empty envelope when the result is resolved and resolved results are excluded, or
    /// when there is neither a feature nor any details. A feature's extent takes precedence over
    /// the detail points.
    /// </summary>
    public override Envelope GetExtent(bool includeResolved)
    {
      if (ErrorDetail.IsResolved && !includeResolved)
      {
        return new Envelope();
      }

      Envelope result;
      if (_erroredFeature != null)
      {
        result = _erroredFeature.Geometry.Extent;
      }
      else
      {
        if (ErrorDetail.Details == null || !ErrorDetail.Details.Any())
        {
          return new Envelope();
        }
        result = EsriUtils.GetExtent(ErrorDetail.Details.Select(x => (ESRI.ArcGIS.Client.Geometry.Geometry)new MapPoint(x.X, x.Y)).ToList());
      }

      // Extents under 0.1 in both directions, such as a single point, become a 10-unit square so a
      // zoom has some area. Example: a point at (100, 200) gives (95, 195) to (105, 205).
      if (Math.Abs(result.XMin - result.XMax) < 0.1 && Math.Abs(result.YMin - result.YMax) < 0.1)
      {
        result = CreateSquare(result.XMin, result.YMin, 10);
      }

      return result;
    }

    /// <summary>
    /// _disposed makes repeated calls no-ops. The base dispose runs whether or not disposing is
    /// true.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (_disposed)
      {
        return;
      }

      if (disposing)
      {
        // free managed resources
        ErrorDetail.PropertyChanged -= Error_PropertyChanged;

        if (_markers != null)
        {
          // Graphics still on the drawing layer are removed before the list is dropped.
          ShowHideErrorInMap(false);
          _markers = null;
        }

        if (_flashMarkers != null)
        {
          _flashMarkers.Clear();
          _flashMarkers = null;
        }
      }

      base.Dispose(disposing);
      _disposed = true;
    }
  }
}
