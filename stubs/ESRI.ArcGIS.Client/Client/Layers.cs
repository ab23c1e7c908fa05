// Stand-in for the ArcGIS Runtime SDK for WPF 10.x (ESRI.ArcGIS.Client), written from this program's calls.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Threading;
using ESRI.ArcGIS.Client.Geometry;

namespace ESRI.ArcGIS.Client
{
	/// <summary>A map layer. The map initializes it when the layer joins its Layers; a failed layer still ends initialized.</summary>
	public abstract class Layer
	{
		public string ID { get; set; }
		public string DisplayName { get; set; }
		public bool Visible { get; set; } = true;
		public double Opacity { get; set; } = 1;
		public double MinimumResolution { get; set; }
		public double MaximumResolution { get; set; } = double.PositiveInfinity;
		public virtual Envelope FullExtent => null;
		public bool IsInitialized { get; private set; }
		public Exception InitializationFailure { get; private set; }

		public event EventHandler Initialized;
		public event EventHandler InitializationFailed;

		public virtual void Initialize()
		{
			if (IsInitialized) return;
			InitializationFailure = GetInitializationFailure();
			if (InitializationFailure != null) InitializationFailed?.Invoke(this, EventArgs.Empty);
			IsInitialized = true;
			Initialized?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>Starts the layer, loading what it shows; returns why it cannot start, or null.</summary>
		protected virtual Exception GetInitializationFailure() => null;

		/// <summary>Runs the action on the caller's synchronization context when there is one, else at once.</summary>
		internal static void Post(Action action)
		{
			var context = SynchronizationContext.Current;
			if (context == null) action();
			else context.Post(_ => action(), null);
		}
	}

	/// <summary>The map's layers; LayersInitialized fires when the last uninitialized one finishes.</summary>
	public class LayerCollection : ObservableCollection<Layer>
	{
		public event EventHandler LayersInitialized;

		protected override void InsertItem(int index, Layer item)
		{
			if (item != null) item.Initialized += Layer_Initialized;
			base.InsertItem(index, item);
		}

		protected override void RemoveItem(int index)
		{
			if (this[index] != null) this[index].Initialized -= Layer_Initialized;
			base.RemoveItem(index);
		}

		protected override void ClearItems()
		{
			foreach (var layer in this.Where(l => l != null)) layer.Initialized -= Layer_Initialized;
			base.ClearItems();
		}

		private void Layer_Initialized(object sender, EventArgs e)
		{
			if (this.All(l => l == null || l.IsInitialized)) LayersInitialized?.Invoke(this, EventArgs.Empty);
		}
	}

	public class GraphicsLayer : Layer, IEnumerable<Graphic>
	{
		public GraphicCollection Graphics { get; } = new GraphicCollection();

		public override Envelope FullExtent =>
			Graphics.Select(g => g.Geometry?.Extent).Where(e => e != null).Aggregate((Envelope)null, (a, e) => a == null ? e : a.Union(e));

		public IEnumerator<Graphic> GetEnumerator() => Graphics.GetEnumerator();
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public interface ILegendSupport
	{
		event EventHandler LegendChanged;
		void QueryLegendInfos(Action<LayerLegendInfo> callback, Action<Exception> errorCallback);
	}

	public class LayerLegendInfo
	{
		public string LayerName { get; set; }
		public IEnumerable<LayerLegendInfo> LayerLegendInfos { get; set; }
		public IEnumerable<LegendItemInfo> LegendItemInfos { get; set; }
	}

	/// <summary>A legend entry; no image is drawn here, so ImageSource stays as set.</summary>
	public class LegendItemInfo
	{
		public string Label { get; set; }
		public System.Windows.Media.ImageSource ImageSource { get; set; }
	}

	/// <summary>A remote map service layer. No service is reached: it starts with an empty legend.</summary>
	public class ArcGISDynamicMapServiceLayer : Layer, ILegendSupport
	{
		public string Url { get; set; }
		public ICredentials Credentials { get; set; }
		public event EventHandler LegendChanged { add { } remove { } }
		public void QueryLegendInfos(Action<LayerLegendInfo> callback, Action<Exception> errorCallback) =>
			callback(new LayerLegendInfo { LayerName = DisplayName });
	}

	/// <summary>A remote tiled service layer. No service is reached: it starts with an empty legend.</summary>
	public class ArcGISTiledMapServiceLayer : Layer, ILegendSupport
	{
		public string Url { get; set; }
		public ICredentials Credentials { get; set; }
		public event EventHandler LegendChanged { add { } remove { } }
		public void QueryLegendInfos(Action<LayerLegendInfo> callback, Action<Exception> errorCallback) =>
			callback(new LayerLegendInfo { LayerName = DisplayName });
	}
}
