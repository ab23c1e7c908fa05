/*
 * Wraps an ArcGIS layer built from a table-of-contents entry and a project layer description. MPK
 * project layers become local feature layers, and map-service layers become dynamic, tiled or
 * feature service layers; the wrapper then applies the name, visibility, opacity and scale range.
 * It records initialization failures from the layer's event. For layers that support legends, it
 * caches a queried legend until the layer raises LegendChanged, which clears the cache and
 * re-raises the event. Subclasses call OnLoaded when the layer is ready, and TedMapServiceLayer
 * does so on the layer's first Initialized event. Dispose unsubscribes the handlers and disposes
 * the wrapped layer.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Media;
using ESRI.ArcGIS.Client;
using ESRI.ArcGIS.Client.Geometry;
using ESRI.ArcGIS.Client.Local;
using ESRI.ArcGIS.Client.Tasks;
using Welnevel.Ted.Common.Models;
using Welnevel.Ted.Editor.Exceptions;
using Welnevel.Ted.Editor.Helpers;
using Welnevel.Ted.Editor.Settings;
using Welnevel.Ted.Model.Enums;

namespace Welnevel.Ted.Editor.Managers.Projects
{
	public abstract class TedLayer : IDisposable
	{
		/// <summary>
		/// Created in the constructor and set to null by Dispose(true), so members that read it
		/// must not be used after disposal.
		/// </summary>
		protected Layer Layer;
		private bool _hasCalledGetLayer;
		private LayerLegendInfo _legend;
		/// <summary>
		/// Set only by the success callback and reset when the layer reports a legend change, so it
		/// controls both caching and the wait loop in QueryLegend.
		/// </summary>
		private bool _legendInitialized;
		private bool _disposed;

		public string DisplayName => Layer.DisplayName;

		public bool HasLegend { get; private set; }

		public bool IsLoaded { get; private set; }

		public bool InitializationFailed => InitializationFailure != null;

		public Exception InitializationFailure { get; private set; }

		public bool Editable { get; protected set; }

		public bool IsVisible
		{
			get { return Layer.Visible; }
			set
			{
				if (Layer.Visible != value)
				{
					Layer.Visible = value;
				}
			}
		}

		/// <summary>
		/// Starts as true in the base constructor; TedMapServiceLayer sets it to false.
		/// </summary>
		public bool IsEmpty { get; protected set; }

		public Envelope FullExtent => Layer.FullExtent;

		public event EventHandler Loaded;
		public event EventHandler LegendChanged;

		protected TedLayer(ProjectTocLayerDTO tocLayer, ProjectLayerDTO projectLayer, ProjectConfiguration projectConfiguration)
		{
			if (tocLayer == null)
			{
				throw new ArgumentNullException(nameof(tocLayer));
			}

			if (projectLayer == null)
			{
				throw new ArgumentNullException(nameof(projectLayer));
			}

			IsEmpty = true;

			Layer = CreateLayer(tocLayer, projectLayer, projectConfiguration);
			Layer.InitializationFailed += Layer_InitializationFailed;

			// HasLegend is fixed here from the concrete layer type, and QueryLegend throws for
			// layers without it.
			if (Layer is ILegendSupport layerWithLegend)
			{
				HasLegend = true;
				layerWithLegend.LegendChanged += layerWithLegend_LegendChanged;
			}
		}

		/// <summary>
		/// Hands out the wrapped layer once only; a second call throws InvalidOperationException.
		/// </summary>
		public Layer GetUnderlyingEsriLayer()
		{
			if (_hasCalledGetLayer)
			{
				throw new InvalidOperationException("GetUnderlyingEsriLayer can be called only once!");
			}

			_hasCalledGetLayer = true;
			return Layer;
		}

		/// <summary>
		/// Returns the cached legend if one exists. Otherwise it polls every 500 ms until the layer
		/// is initialized, throws if initialization failed, then requests the legend and polls
		/// every 50 ms until a callback supplies the result or an error. Callers that arrive before
		/// the cache is filled each issue their own request.
		/// </summary>
		public virtual async Task<LayerLegendInfo> QueryLegend()
		{
			if (!HasLegend)
			{
				throw new InvalidOperationException("You cannot query legend for layers that do not have legend!");
			}

			if (_legendInitialized)
			{
				return _legend;
			}

			while (!Layer.IsInitialized)
			{
				await Task.Delay(500);
			}

			if (InitializationFailed)
			{
				throw new LegendLoadingException();
			}

			// The failure callback may receive null, so a substitute exception is stored to let
			// the wait loop end and the error be thrown.
			Exception legendError = null;
			((ILegendSupport)Layer).QueryLegendInfos(LegendSuccessCallback, ex =>
				{
					// legenda není dostupná
					legendError = ex ?? new LegendLoadingException();
				}
			);

			// Completes through the success callback, or through the failure callback, which
			// records the error so it can be thrown here.
			while (!_legendInitialized && legendError == null)
			{
				await Task.Delay(50);
			}

			if (legendError != null)
			{
				throw new LegendLoadingException(legendError);
			}

			return _legend;
		}

		protected void OnLoaded()
		{
			IsLoaded = true;
			// Copied again at load time, so InitializationFailed reflects the layer's state even
			// if the failure event was not seen.
			InitializationFailure = Layer.InitializationFailure;
			Loaded?.Invoke(this, new EventArgs());
		}

		protected void OnLegendChanged()
		{
			if (LegendChanged != null)
			{
				LegendChanged(this, new EventArgs());
			}
		}

		private void LegendSuccessCallback(LayerLegendInfo legendInfo)
		{
			_legend = legendInfo;
			_legendInitialized = true;
		}

		private void layerWithLegend_LegendChanged(object sender, EventArgs e)
		{
			// Clearing the cache makes the next QueryLegend fetch a fresh legend instead of
			// returning the stale one.
			_legendInitialized = false;
			_legend = null;
			OnLegendChanged();
		}

		private void Layer_InitializationFailed(object sender, EventArgs e)
		{
			InitializationFailure = Layer.InitializationFailure;
		}

		private static Layer CreateLayer(ProjectTocLayerDTO tocLayer, ProjectLayerDTO projectLayer, ProjectConfiguration configuration)
		{
			Layer layer;

			var mpkProjectLayer = projectLayer as ProjectLayerMpkDTO;
			var mapServiceProjectLayer = projectLayer as ProjectLayerMapServiceDTO;

			// The project layer's runtime type picks the builder; any other type throws
			// NotSupportedException. The configuration is only read on the MPK branch.
			if (mpkProjectLayer != null)
			{
				layer = CreateFeatureLayer(mpkProjectLayer, configuration.FeatureTypeCodeFieldName, tocLayer.FeatureTypeCode);
			}
			else if (mapServiceProjectLayer != null)
			{
				layer = CreateServiceLayer(mapServiceProjectLayer);
			}
			else
			{
				throw new NotSupportedException("Unsupported project layer type!");
			}

			// A new GUID for each instance, so two wrappers built from the same entry get
			// different IDs.
			layer.ID = Guid.NewGuid().ToString();
			layer.DisplayName = tocLayer.Name;
			layer.Visible = tocLayer.IsVisible;
			layer.Opacity = tocLayer.Opacity;
			// A scale of zero or less leaves the resolution limit unset.
			if (tocLayer.MinScale > 0)
			{
				layer.MinimumResolution = EsriUtils.GetResolutionFromScale(tocLayer.MinScale);
			}
			if (tocLayer.MaxScale > 0)
			{
				layer.MaximumResolution = EsriUtils.GetResolutionFromScale(tocLayer.MaxScale);
			}

			return layer;
		}

		private static ArcGISLocalFeatureLayer CreateFeatureLayer(ProjectLayerMpkDTO mpkProjectLayer, string featureTypeCodeFieldName, int featureTypeCode)
		{
			// Without a feature service, an unconfigured local feature layer is returned.
			if (mpkProjectLayer.FeatureService == null)
			{
				return new ArcGISLocalFeatureLayer();
			}

			// The cast throws if FeatureService is not a LocalFeatureService. A code of 0 means no
			// filter; for field name Code and code 12, the filter is "Code=12".
			return new ArcGISLocalFeatureLayer((LocalFeatureService)mpkProjectLayer.FeatureService, mpkProjectLayer.FeatureClassName)
			{
				Editable = mpkProjectLayer.IsEditable,
				AutoSave = false,
				DisableClientCaching = true,
				OutFields = new OutFields { "*" },
				ReturnZ = true,
				SelectionColor = new SolidColorBrush(UserPreferences.UserSymbolSettings.SelectionColor),
				Where = (featureTypeCode != 0 ? $"{featureTypeCodeFieldName}={featureTypeCode}" : null)
			};
		}

		private static Layer CreateServiceLayer(ProjectLayerMapServiceDTO projectLayer)
		{
			// NotTested falls through to the Dynamic case. For each service type, credentials are
			// attached only when both user name and password are non-empty.
			switch (projectLayer.MapServiceType)
			{
				case MapServiceTypeEnum.NotTested:
					// NotTested pracuju jako Dynamic
				case MapServiceTypeEnum.Dynamic:
					var dynamicLayer = new ArcGISDynamicMapServiceLayer { Url = projectLayer.Url };

					if (!string.IsNullOrEmpty(projectLayer.Username) && !string.IsNullOrEmpty(projectLayer.Password))
					{
						dynamicLayer.Credentials = new System.Net.NetworkCredential(projectLayer.Username, projectLayer.Password);
					}

					return dynamicLayer;
				case MapServiceTypeEnum.Tiled:
					var tiledLayer = new ArcGISTiledMapServiceLayer { Url = projectLayer.Url };

					if (!string.IsNullOrEmpty(projectLayer.Username) && !string.IsNullOrEmpty(projectLayer.Password))
					{
						tiledLayer.Credentials = new System.Net.NetworkCredential(projectLayer.Username, projectLayer.Password);
					}

					return tiledLayer;
				case MapServiceTypeEnum.Feature:
					var featureLayer = new FeatureLayer { Url = projectLayer.Url };

					if (!string.IsNullOrEmpty(projectLayer.Username) && !string.IsNullOrEmpty(projectLayer.Password))
					{
						featureLayer.Credentials = new System.Net.NetworkCredential(projectLayer.Username, projectLayer.Password);
					}

					return featureLayer;
				default:
					throw new ArgumentOutOfRangeException($"Je potřeba doimplementovat podporu pro nový MapServiceType '{projectLayer.MapServiceType}'!");
			}
		}

		public void Dispose()
		{
			Dispose(true);
		}

		protected virtual void Dispose(bool disposing)
		{
			// Repeated calls do nothing once the first call has finished.
			if (_disposed)
			{
				return;
			}

			if (disposing)
			{
				Layer.InitializationFailed -= Layer_InitializationFailed;

				if (Layer is ILegendSupport layerWithLegend)
				{
					layerWithLegend.LegendChanged -= layerWithLegend_LegendChanged;
				}
			}

			(Layer as IDisposable)?.Dispose();
			// The reference is cleared only on explicit disposal, although the wrapped layer is
			// disposed either way.
			if (disposing)
			{
				Layer = null;
			}
			_disposed = true;
		}
	}

	public class TedMapServiceLayer : TedLayer
	{
		/// <summary>
		/// Values outside 0 to 1 are clamped: 1.5 becomes 1 and -0.2 becomes 0.
		/// </summary>
		public double Opacity
		{
			get { return Layer.Opacity; }
			set
			{
				if (value < 0)
				{
					value = 0;
				}
				else if (value > 1)
				{
					value = 1;
				}

				Layer.Opacity = value;
			}
		}

		public TedMapServiceLayer(ProjectTocLayerDTO tocLayer, ProjectLayerMapServiceDTO projectLayer, ProjectConfiguration projectConfiguration) : base(tocLayer, projectLayer, projectConfiguration)
		{
			IsEmpty = false;
			// Subscribed after the base constructor has created Layer; the handler raises Loaded.
			Layer.Initialized += Layer_Initialized;
		}

		private void Layer_Initialized(object sender, EventArgs e)
		{
			// Unsubscribing first makes OnLoaded run once, even if the layer raises Initialized
			// again.
			Layer.Initialized -= Layer_Initialized;
			OnLoaded();
		}

		protected override void Dispose(bool disposing)
		{
			// Layer is null after an earlier Dispose(true), so the check avoids a null reference
			// before the base call returns early.
			if (disposing && Layer != null)
			{
				Layer.Initialized -= Layer_Initialized;
			}

			base.Dispose(disposing);
		}
	}
}
