// Stand-in for the ArcGIS Runtime SDK for WPF 10.x (ESRI.ArcGIS.Client.Map), written from this program's calls.
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using ESRI.ArcGIS.Client.Geometry;

[assembly: XmlnsDefinition("http://schemas.esri.com/arcgis/client/2009", "ESRI.ArcGIS.Client")]

namespace ESRI.ArcGIS.Client
{
	public class ExtentEventArgs : EventArgs
	{
		public ExtentEventArgs(Envelope oldExtent) { OldExtent = oldExtent; }
		public Envelope OldExtent { get; }
	}

	/// <summary>
	/// The map control. It draws nothing: it keeps a centre and a resolution (map units per pixel), from which
	/// Extent, Scale, ScreenToMap and MapToScreen follow for the control's last non-zero size, which it keeps while hidden.
	/// It initializes the layers it is given.
	/// Navigation is immediate (no animation), and a map not laid out yet is laid out first; the wheel zooms.
	/// </summary>
	public class Map : Control
	{
		public class MouseEventArgs : EventArgs
		{
			public MapPoint MapPoint { get; internal set; }
			public Point ScreenPoint { get; internal set; }
		}

		public static readonly DependencyProperty LayersProperty = DependencyProperty.Register(
			nameof(Layers), typeof(LayerCollection), typeof(Map), new PropertyMetadata(null, OnLayersChanged));

		private double _cx, _cy, _resolution = double.NaN;
		private Envelope _pendingExtent;
		private Point? _pressed;
		private Size _size;

		public Map()
		{
			Focusable = true;
			Layers = new LayerCollection();
		}

		public LayerCollection Layers
		{
			get => (LayerCollection)GetValue(LayersProperty);
			set => SetValue(LayersProperty, value);
		}

		public SpatialReference SpatialReference { get; private set; }
		public double MinimumResolution { get; set; }
		public TimeSpan ZoomDuration => TimeSpan.Zero;
		public TimeSpan PanDuration => TimeSpan.Zero;

		/// <summary>Map units per pixel; NaN until the map has an extent.</summary>
		public double Resolution => HasExtent ? _resolution : double.NaN;

		/// <summary>1:n for the resolution in metres per pixel at the screen's DPI; NaN until the map has an extent.</summary>
		public double Scale => Resolution * 39.3700787 * Dpi;

		/// <summary>The visible extent; null until the map has one.</summary>
		public Envelope Extent
		{
			get
			{
				if (!HasExtent) return null;
				double hw = _resolution * _size.Width / 2, hh = _resolution * _size.Height / 2;
				return new Envelope(_cx - hw, _cy - hh, _cx + hw, _cy + hh) { SpatialReference = SpatialReference };
			}
		}

		public event EventHandler<ExtentEventArgs> ExtentChanging;
		public event EventHandler<ExtentEventArgs> ExtentChanged;
		public event EventHandler<MouseEventArgs> MouseClick;

		private bool HasExtent => !double.IsNaN(_resolution) && _size.Width > 0 && _size.Height > 0;

		private double Dpi => VisualTreeHelper.GetDpi(this).PixelsPerInchX;

		public MapPoint ScreenToMap(Point screenPoint)
		{
			var e = Extent;
			return e == null ? null : new MapPoint(e.XMin + screenPoint.X * _resolution, e.YMax - screenPoint.Y * _resolution, SpatialReference);
		}

		public Point MapToScreen(MapPoint mapPoint)
		{
			var e = Extent;
			return e == null ? new Point(double.NaN, double.NaN) : new Point((mapPoint.X - e.XMin) / _resolution, (e.YMax - mapPoint.Y) / _resolution);
		}

		/// <summary>Shows the whole geometry; a point or a zero-size box only pans; an empty box changes nothing.</summary>
		public void ZoomTo(Geometry.Geometry geometry)
		{
			var e = geometry?.Extent;
			if (e == null || double.IsNaN(e.Width + e.Height)) return;
			SpatialReference ??= geometry.SpatialReference ?? e.SpatialReference;
			// A map shown just now is laid out first, so that it has its extent when the call returns.
			if (!(_size.Width > 0 && _size.Height > 0)) UpdateLayout();
			if (!(_size.Width > 0 && _size.Height > 0))
			{
				_pendingExtent = e;
				return;
			}
			double res = Math.Max(e.Width / _size.Width, e.Height / _size.Height);
			var c = e.GetCenter();
			Navigate(c.X, c.Y, res > 0 ? res : double.IsNaN(_resolution) ? 1 : _resolution);
		}

		public void PanTo(Geometry.Geometry geometry)
		{
			var e = geometry?.Extent;
			if (e == null || double.IsNaN(e.Width + e.Height)) return;
			if (!HasExtent) { ZoomTo(geometry); return; }
			var c = e.GetCenter();
			Navigate(c.X, c.Y, _resolution);
		}

		/// <summary>A factor above 1 zooms in: 2 halves the resolution.</summary>
		public void Zoom(double factor)
		{
			if (HasExtent && factor > 0) Navigate(_cx, _cy, _resolution / factor);
		}

		public void ZoomToResolution(double resolution)
		{
			if (HasExtent && resolution > 0) Navigate(_cx, _cy, resolution);
		}

		private void Navigate(double cx, double cy, double resolution)
		{
			var old = Extent;
			_cx = cx;
			_cy = cy;
			_resolution = Math.Max(resolution, MinimumResolution);
			RaiseExtent(old);
		}

		private void RaiseExtent(Envelope old)
		{
			var args = new ExtentEventArgs(old);
			ExtentChanging?.Invoke(this, args);
			ExtentChanged?.Invoke(this, args);
		}

		protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
		{
			base.OnRenderSizeChanged(sizeInfo);
			if (!(sizeInfo.NewSize.Width > 0 && sizeInfo.NewSize.Height > 0)) return;
			Size old = _size;
			_size = sizeInfo.NewSize;
			var pending = _pendingExtent;
			_pendingExtent = null;
			if (pending != null) ZoomTo(pending);
			else if (HasExtent)
			{
				double hw = _resolution * old.Width / 2, hh = _resolution * old.Height / 2;
				RaiseExtent(old.Width > 0 && old.Height > 0 ? new Envelope(_cx - hw, _cy - hh, _cx + hw, _cy + hh) { SpatialReference = SpatialReference } : null);
			}
		}

		/// <summary>Only a transparent surface, so that the map receives the mouse.</summary>
		protected override void OnRender(DrawingContext drawingContext) =>
			drawingContext.DrawRectangle(Brushes.Transparent, null, new Rect(RenderSize));

		protected override void OnMouseWheel(MouseWheelEventArgs e)
		{
			base.OnMouseWheel(e);
			Zoom(e.Delta > 0 ? 2 : 0.5);
		}

		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonDown(e);
			Focus();
			_pressed = e.GetPosition(this);
		}

		/// <summary>A press and release within 3 pixels is a click.</summary>
		protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonUp(e);
			var p = e.GetPosition(this);
			if (_pressed is Point start && (p - start).Length < 3)
				MouseClick?.Invoke(this, new MouseEventArgs { MapPoint = ScreenToMap(p), ScreenPoint = p });
			_pressed = null;
		}

		private static void OnLayersChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var map = (Map)d;
			if (e.OldValue is LayerCollection old) old.CollectionChanged -= map.Layers_CollectionChanged;
			if (e.NewValue is LayerCollection layers)
			{
				layers.CollectionChanged += map.Layers_CollectionChanged;
				foreach (var layer in layers) layer?.Initialize();
			}
		}

		private void Layers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			foreach (Layer layer in e.NewItems ?? new Layer[0]) layer?.Initialize();
		}
	}
}
