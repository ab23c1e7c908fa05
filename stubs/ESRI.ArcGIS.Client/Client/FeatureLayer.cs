// Stand-in for the ArcGIS Runtime SDK for WPF 10.x (ESRI.ArcGIS.Client), written from this program's calls.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Windows.Media;
using ESRI.ArcGIS.Client.FeatureService;
using ESRI.ArcGIS.Client.Graphics;
using ESRI.ArcGIS.Client.Tasks;

namespace ESRI.ArcGIS.Client
{
	public class EndEditEventArgs : EventArgs { }

	/// <summary>
	/// Graphics with layer info and an edit cycle: added, removed or changed graphics make HasEdits true
	/// until SaveEdits ends in EndSaveEdits (or SaveEditsFailed). Initialize fires Initialized, then UpdateCompleted.
	/// </summary>
	public class FeatureLayer : GraphicsLayer, ILegendSupport
	{
		private readonly HashSet<Graphic> _edited = new HashSet<Graphic>();
		private readonly List<Graphic> _removed = new List<Graphic>();
		private IRenderer _renderer;

		public FeatureLayer()
		{
			Graphics.CollectionChanged += Graphics_CollectionChanged;
		}

		public string Url { get; set; }
		public ICredentials Credentials { get; set; }
		public bool Editable { get; set; } = true;
		public bool AutoSave { get; set; } = true;
		public bool DisableClientCaching { get; set; }
		public OutFields OutFields { get; set; }
		public bool ReturnZ { get; set; }
		public Brush SelectionColor { get; set; }
		public string Where { get; set; }
		public FeatureLayerInfo LayerInfo { get; set; }
		public bool RendererTakesPrecedence { get; set; } = true;
		public int SelectionCount => Graphics.Count(g => g.Selected);
		public bool HasEdits => _edited.Count > 0 || _removed.Count > 0;

		public IRenderer Renderer
		{
			get => _renderer;
			set { _renderer = value; LegendChanged?.Invoke(this, EventArgs.Empty); }
		}

		public event EventHandler UpdateCompleted;
		public event EventHandler<EndEditEventArgs> EndSaveEdits;
		public event EventHandler<TaskFailedEventArgs> SaveEditsFailed;
		public event EventHandler LegendChanged;

		public override void Initialize()
		{
			if (IsInitialized) return;
			LayerInfo ??= new FeatureLayerInfo();
			base.Initialize();
			if (InitializationFailure == null) UpdateCompleted?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>Why a save cannot be done now, or null.</summary>
		protected virtual Exception GetSaveFailure() =>
			!Editable ? new InvalidOperationException($"Layer '{DisplayName}' is not editable.")
			: !IsInitialized || InitializationFailure != null ? new InvalidOperationException($"Layer '{DisplayName}' is not initialized.")
			: null;

		/// <summary>Stores the graphics added or changed and those removed since the last save; returns why it could not, or null.</summary>
		protected virtual Exception StoreEdits(IList<Graphic> edited, IList<Graphic> removed) => null;

		/// <summary>Stores the edits; a failure keeps them for the next save.</summary>
		public void SaveEdits()
		{
			Post(() =>
			{
				var error = GetSaveFailure() ?? StoreEdits(_edited.ToList(), _removed.ToList());
				if (error != null)
				{
					SaveEditsFailed?.Invoke(this, new TaskFailedEventArgs(error));
					return;
				}
				_edited.Clear();
				_removed.Clear();
				EndSaveEdits?.Invoke(this, new EndEditEventArgs());
			});
		}

		public void QueryLegendInfos(Action<LayerLegendInfo> callback, Action<Exception> errorCallback)
		{
			var labels = Renderer switch
			{
				SimpleRenderer _ => new[] { DisplayName },
				ClassBreaksRenderer c => c.Classes.Select(i => i.Label).Concat(DefaultSymbolLabel(c.DefaultSymbol)),
				UniqueValueRenderer u => u.Infos.Select(i => i.Value?.ToString()).Concat(DefaultSymbolLabel(u.DefaultSymbol)),
				_ => Enumerable.Empty<string>()
			};
			callback(new LayerLegendInfo { LayerName = DisplayName, LegendItemInfos = labels.Select(l => new LegendItemInfo { Label = l }).ToArray() });
		}

		/// <summary>A renderer's default symbol is listed after its classes, labelled as a simple renderer's entry.</summary>
		private IEnumerable<string> DefaultSymbolLabel(Symbols.Symbol defaultSymbol) =>
			defaultSymbol == null ? Enumerable.Empty<string>() : new[] { DisplayName };

		private void Graphics_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			foreach (Graphic g in e.OldItems ?? new Graphic[0])
			{
				g.AttributeValueChanged -= Graphic_Changed;
				g.PropertyChanged -= Graphic_PropertyChanged;
				_edited.Remove(g);
				if (IsInitialized) _removed.Add(g);
			}
			foreach (Graphic g in e.NewItems ?? new Graphic[0])
			{
				g.AttributeValueChanged += Graphic_Changed;
				g.PropertyChanged += Graphic_PropertyChanged;
				if (!IsInitialized) continue;
				_removed.Remove(g);
				_edited.Add(g);
			}
		}

		private void Graphic_Changed(object sender, DictionaryChangedEventArgs e) => _edited.Add((Graphic)sender);

		private void Graphic_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(Graphic.Geometry)) _edited.Add((Graphic)sender);
		}
	}
}
