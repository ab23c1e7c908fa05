using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media;
using Welnevel.Ted.Common;
using Welnevel.Ted.Common.Models;
using Welnevel.Ted.Editor.Assets;
using Welnevel.Ted.Editor.Helpers;
using Welnevel.Ted.Editor.Widgets.CustomSymbols;
using Welnevel.Ted.Model.Enums;
using ESRI.ArcGIS.Client;
using ESRI.ArcGIS.Client.FeatureService;
using ESRI.ArcGIS.Client.Geometry;
using Geometry = ESRI.ArcGIS.Client.Geometry.Geometry;
using ESRI.ArcGIS.Client.Local;
using ESRI.ArcGIS.Client.Symbols;
using ESRI.ArcGIS.Client.Tasks;
using NLog;

namespace Welnevel.Ted.Editor.Managers.Projects
{
	public class TedFeatureLayer : TedLayer
	{
		#region Public events

		public event EventHandler SelectionChanged;
		
		public event EventHandler<FeaturesChangedEventArgs> FeaturesChanged;

		public event EventHandler<DeletedFeaturesVisibilityChangedEventArgs> DeletedFeaturesVisibilityChanged;

		public event EventHandler SaveEditsFailed;
		
		#endregion

		#region Protected events

		protected event EventHandler<FeaturesCollectionChangedEventArgs> FeaturesCollectionChanged;

		#endregion

		#region Static members

		protected static readonly Brush DeletedFeaturesBrush;

		protected static readonly Brush DeletedFeaturesFillBrush;

		static TedFeatureLayer()
		{
			DeletedFeaturesBrush = Brushes.DarkGray;
			DeletedFeaturesFillBrush = Brushes.LightGray;
		}

		#endregion

		#region Private members

		private bool _disposed;

		private readonly Project _project;
		private ArcGISLocalFeatureLayer _featureLayer;
		private readonly GeometryTypeEnum _mpkLayerGeometryType;
		private bool _hasPendingSave;
		private IRenderer _originalRenderer;

		private List<TedFeature> _internalFeatures;
		private List<TedFeature> _selectedFeatures;

		private readonly List<TedFeature> _pendingDeletes = new List<TedFeature>();
		private readonly List<TedFeature> _pendingHardDeletes = new List<TedFeature>();
		private readonly List<TedFeature> _pendingAdds = new List<TedFeature>();

		// What the save in flight sends; EndSaveEdits applies only these, so adds and hard deletes
		// made meanwhile stay pending for the next save.
		private List<TedFeature> _savingAdds = new List<TedFeature>();
		private List<TedFeature> _savingHardDeletes = new List<TedFeature>();

		#endregion

		#region Public members

		public readonly int? FeatureTypeCode;

		public readonly string LayerUniqueId;

		public readonly string DeletorFieldName;

		public readonly string FeatureTypeCodeFieldName;

		public IReadOnlyList<TedFeature> Features => _internalFeatures;

		public IReadOnlyList<TedFeature> SelectedFeatures => _selectedFeatures;

		public FeatureLayerInfo LayerInfo
		{
			get;
			private set;
		}

		public int FeaturesCount
		{
			get
			{
				// A graphic with no deletor key counts as not deleted, as in the IsEmpty checks below.
				if (!ShowingDeletedFeatures)
				{
					return _featureLayer.Graphics.Count(feature => !feature.Attributes.ContainsKey(DeletorFieldName) || feature.Attributes[DeletorFieldName] == null);
				}

				return _featureLayer.Graphics.Count;
			}
		}

		public string Url => _featureLayer.Url;

		public int SelectionCount => _featureLayer.SelectionCount;

		public GeometryTypeEnum GeometryType
		{
			get;
			private set;
		}

		/// <summary>
		/// Built-in GP draw tool internally holds CustomSymbol (= entity) for usage in non-"EditorMode" map tools.
		/// Similarly, it keeps using it when Editor Mode is active.
		/// This is because GP draw tool is not "Note" TED tool and communication with GP is unidirectional (e.g. TED -> GP) only.
		/// </summary>
		public CustomSymbol CustomSymbol
		{
			get;
			private set;
		}

		public bool ShowingDeletedFeatures
		{
			get;
			private set;
		}

		/// <summary>
		/// The layer's data; a changeset's map packages hold it in S-JTSK (WKID 102067), as the
		/// project's extent is.
		/// </summary>
		public TedLayerData TedData { get; } = new TedLayerData(new SpatialReference(102067));

		/// <summary>
		/// The table of contents entry showing this layer; set when the entry is made.
		/// </summary>
		public TocLayerViewModel TocLayerViewModel { get; internal set; }

		#endregion

		#region Public ctors

		public TedFeatureLayer(
			ProjectTocLayerDTO tocLayer,
			ProjectLayerMpkDTO mpkProjectLayer,
			Project project,
			IDictionary<string, CustomSymbol> customSymbology) : base(tocLayer, mpkProjectLayer, project.Configuration)
		{
			_project = project;
			_featureLayer = (ArcGISLocalFeatureLayer) Layer;

			// Handlers are attached in the constructor, and the layer may start up before or after
			// it. LayerInfo and GeometryType are not set until Initialized fires.
			_featureLayer.Initialized += _featureLayer_Initialized;
			_featureLayer.SaveEditsFailed += _featureLayer_SaveEditsFailed;
			_featureLayer.EndSaveEdits += _featureLayer_EndSaveEdits;

			// GeometryType is set after layer 'Initialized' event is fired
			// as the value mus be read from the layer info.
			_mpkLayerGeometryType = mpkProjectLayer.GeometryType;

			_internalFeatures = new List<TedFeature>();
			_selectedFeatures = new List<TedFeature>();
			GeometryType = GeometryTypeEnum.Unknown;

			Editable = _featureLayer.Editable;

			// A zero code from the TOC means "no feature type", so both the code and its field
			// name stay null.
			FeatureTypeCode = tocLayer.FeatureTypeCode == 0 ? (int?) null : tocLayer.FeatureTypeCode;

			DeletorFieldName = project.Configuration.DeletorFieldName;

			if (FeatureTypeCode.HasValue)
			{
				FeatureTypeCodeFieldName = project.Configuration.FeatureTypeCodeFieldName;
			}

			// The id is used as the key into the custom symbology dictionary, so a layer keeps the
			// same key across sessions.
			LayerUniqueId = GetLayerSymbologyUniqueId(tocLayer, mpkProjectLayer);

			CustomSymbol = customSymbology.ContainsKey(LayerUniqueId) ? customSymbology[LayerUniqueId] : null;
		}
		
		#endregion

		#region Public methods

		/// <summary>
		/// Adds new feature to the featurelayer.
		/// Takes Feature Template (if present) prototypes into account.
		/// </summary>
		/// <param name="geometry"></param>
		/// <param name="attributes"></param>
		public TedFeature AddFeature(Geometry geometry, IDictionary<string, object> attributes, bool setEditorAttributes)
		{
			var graph = new Graphic
			{
				Geometry = CreateValidGeometry(geometry),
			};

			var newFeature = CreateFeature(graph);

			SetAttributes(newFeature, CreateAttributes(attributes, setEditorAttributes));

			_pendingAdds.Add(newFeature);

			return newFeature;
		}

		/// <summary>
		/// Deletes existing feature from the featurelayer.
		/// </summary>
		/// <param name="feature">Feature to be deleted.</param>
		/// <param name="hardDelete">TRUE if feature should be hard-deleted (= from DB) instead of soft-deleting it (= DELETOR is set).</param>
		public void DeleteFeature(TedFeature feature, bool hardDelete = false)
		{
			if (feature.IsLocked)
			{
				throw new InvalidOperationException(GetEditingLockedFeatureExceptionMessage(feature));
			}

			// The feature is unselected first, because a deleted feature can no longer be
			// selected.
			UnselectFeaturesByObjectId(new object[] { feature.ObjectId });

			// A layer without a deletor field cannot hold a soft delete, so the delete becomes a
			// hard delete.
			hardDelete = hardDelete || LayerInfo.Fields.FirstOrDefault(x => x.FieldName == DeletorFieldName) == null;

			if (hardDelete)
			{
				_pendingHardDeletes.Add(feature);
			}
			else
			{
				var attr = new Dictionary<string, object>
				{
					{_project.Configuration.DeletorFieldName, _project.Id},
					{_project.Configuration.DeletedFieldName, DateTime.Now},
				};

				SetAttributes(feature, attr);

				// The soft delete is only an attribute change on the graphic. It is saved as an
				// edit and the feature stays in Features, drawn grey or transparent by the
				// deleted-features renderer.
				_pendingDeletes.Add(feature);
			}
		}

		/// <summary>
		/// Erases deletion data for given feature.
		/// Changes are "pending" to be succesfully saved.
		/// </summary>
		/// <param name="feature"></param>
		public void UndeleteFeature(TedFeature feature)
		{
			var attr = new Dictionary<string, object>
			{
				{_project.Configuration.DeletorFieldName, null},
				{_project.Configuration.DeletedFieldName, null},
			};

			// The feature is not locked here or taken off _pendingDeletes, so a restore made
			// before SaveEdits still shows up as deleted in the FeaturesChanged event.
			SetAttributes(feature, attr);
		}

		/// <summary>
		/// Updates existing feature's attributes or geometry or both.
		/// </summary>
		/// <param name="feature"></param>
		/// <param name="newGeometry"></param>
		/// <param name="attributes"></param>
		/// <param name="editorAttributes">Optional 2-tuple composed of "editor" and "edited" attributes to be set. By default, Project Id and current date time are set.</param>
		public void UpdateFeature(TedFeature feature, Geometry newGeometry, IDictionary<string, object> attributes, Tuple<int?,DateTime?> editorAttributes = null)
		{
			if (feature.IsLocked)
			{
				throw new InvalidOperationException(GetEditingLockedFeatureExceptionMessage(feature));
			}

			if (newGeometry != null)
			{
				feature.GetUnderlyingEsriGraphic().Geometry = CreateValidGeometry(newGeometry);
			}

			// Key and system fields are filtered out here. The editor fields are then written in
			// the next step, overriding whatever value the caller gave.
			SetAttributes(feature, attributes.Where(x => IsEditableAttribute(x.Key)).ToDictionary(x => x.Key, y => y.Value));

			var attr = new Dictionary<string, object>
			{
				{_project.Configuration.EditorFieldName, editorAttributes != null ? editorAttributes.Item1 : _project.Id},
				{_project.Configuration.EditedFieldName, editorAttributes != null ? editorAttributes.Item2 : DateTime.Now},
			};

			SetAttributes(feature, attr);
		}

		/// <summary>
		/// Commit pending changes to feature layer.
		/// Use this method exlicitly only in the **last** operation when all features edit tool drawing modifications are done.
		/// Failing to do so will lead to unwanted duplicities in DB when editing a feature geometry 
		/// because of various ESRI TED code internals that are unknown for us.
		/// </summary>
		public async void SaveEdits()
		{
			while (_hasPendingSave)
			{
				await System.Threading.Tasks.Task.Delay(50);
			}

			// Added and hard-deleted graphics reach the ESRI layer only here, not in AddFeature or
			// DeleteFeature, so Features and FeaturesCount leave them out until the save ends. Graphics
			// that a failed save left in the layer are not added again.
			var addedFeatures = _pendingAdds.Select(x => x.GetUnderlyingEsriGraphic()).Where(x => !_featureLayer.Graphics.Contains(x)).ToList();
			_featureLayer.Graphics.AddRange(addedFeatures);

			var hardDeletedFeatures = _pendingHardDeletes.Select(x => x.GetUnderlyingEsriGraphic()).ToList();
			foreach (var graphic in hardDeletedFeatures)
			{
				_featureLayer.Graphics.Remove(graphic);
			}

			if (addedFeatures.Any() || hardDeletedFeatures.Any())
			{
				FeaturesCollectionChanged?.Invoke(this, new FeaturesCollectionChangedEventArgs(hardDeletedFeatures, addedFeatures));
			}

			// When there are no layer edits, SaveEdits is not called and _hasPendingSave stays
			// false, so EndSaveEdits never runs and the pending lists are kept for the next call.
			if (_featureLayer.HasEdits)
			{
				// Set before the save starts so that a SaveEdits call made meanwhile waits in the
				// loop above until one of the save handlers clears it.
				_hasPendingSave = true;
				_savingAdds = _pendingAdds.ToList();
				_savingHardDeletes = _pendingHardDeletes.ToList();
				_featureLayer.SaveEdits();
			}
		}

		public void SelectFeaturesByObjectId(IEnumerable<object> oids)
		{
			SelectFeaturesByObjectId(oids?.ToList());
		}

		public void SelectFeaturesByObjectId(IList<object> oids)
		{
			PerformSelectionByObjectId(oids, true);
		}

		public void UnselectFeaturesByObjectId(IEnumerable<object> oids)
		{
			UnselectFeaturesByObjectId(oids?.ToList());
		}

		public void UnselectFeaturesByObjectId(IList<object> oids)
		{
			PerformSelectionByObjectId(oids, false);
		}

		public void ClearSelection()
		{
			if (SelectionCount == 0)
			{
				// Gracefully handle situation where ClearSelection() is called more than once.
				return;
			}

			// Better performance
			PerformSelectionByFeatures(Features.Where(x => x.IsSelected), false);
		}

		#endregion

		#region Public members - Deleted features highlighting methods

		public void ShowDeletedFeatures()
		{
			if (!CanShowDeletedFeatures())
			{
				throw new InvalidOperationException("You cannot show deleted features for uninitialized layer or layer without a deletor field!");
			}

			if (ShowingDeletedFeatures)
			{
				return;
			}

			ShowDeletedFeaturesCore(_featureLayer, DeletorFieldName);
			ShowingDeletedFeatures = true;

			DeletedFeaturesVisibilityChanged?.Invoke(this, new DeletedFeaturesVisibilityChangedEventArgs(true, DeletorFieldName));
		}

		public void HideDeletedFeatures()
		{
			if (!CanShowDeletedFeatures())
			{
				throw new InvalidOperationException("You cannot hide deleted features for uninitialized layer or layer without a deletor field!");
			}

			if (!ShowingDeletedFeatures)
			{
				return;
			}

			HideDeletedFeaturesCore(_featureLayer, DeletorFieldName);
			ShowingDeletedFeatures = false;

			DeletedFeaturesVisibilityChanged?.Invoke(this, new DeletedFeaturesVisibilityChangedEventArgs(false, DeletorFieldName));
		}

		public bool CanShowDeletedFeatures()
		{
			if (!_featureLayer.IsInitialized || _featureLayer.InitializationFailure != null)
			{
				return false;
			}

			return _featureLayer.LayerInfo.Fields.FirstOrDefault(field => field.FieldName == DeletorFieldName) != null;
		}

		#endregion

		#region Public members - Custom symbol methods

		/// <summary>
		/// Proceeds with changing default symbol of the featurelayer.
		/// The changes are global.
		/// This allows symbol dependent MapTooltips/SmartInfo
		/// behave correctly for given layer
		/// </summary>
		/// <param name="symbol"></param>
		public void SetCustomSymbol(CustomSymbol symbol)
		{
			if (!_featureLayer.IsInitialized || _featureLayer.InitializationFailure != null)
			{
				throw new InvalidOperationException("You cannot set custom symbol for uninitialized layer!");
			}

			if (!IsSymbolValidForLayerType(symbol, GeometryType))
			{
				throw new ArgumentOutOfRangeException(nameof(symbol), "Incompatible custom symbol and layer geometry type!");
			}

			CustomSymbol = symbol;

			SetLayerRenderer(_featureLayer, CustomSymbol);
		}

		public void ResetCustomSymbol()
		{
			if (!_featureLayer.IsInitialized || _featureLayer.InitializationFailure != null)
			{
				throw new InvalidOperationException("You cannot reset custom symbol for uninitialized layer!");
			}

			if (CustomSymbol == null)
			{
				return;
			}

			CustomSymbol = null;

			ResetLayerRenderer(_featureLayer);
		}

		#endregion

		public IRenderer GetRenderer()
		{
			return _featureLayer.Renderer;
		}

		#region Event handlers

		private void _featureLayer_Initialized(object sender, EventArgs e)
		{
			// One-time handler: it detaches itself, so a second Initialized does not stack
			// renderers or handlers.
			_featureLayer.Initialized -= _featureLayer_Initialized;

			LayerInfo = _featureLayer.LayerInfo;
			GeometryType = GetGeometryType(_mpkLayerGeometryType);

			if (_featureLayer.InitializationFailure == null)
			{
				// A stored symbol that does not fit the real geometry type is dropped, and the
				// layer falls back to its own renderer.
				if (CustomSymbol != null && !IsSymbolValidForLayerType(CustomSymbol, GeometryType))
				{
					CustomSymbol = null;
				}

				if (CustomSymbol == null)
				{
					if (GeometryType == GeometryTypeEnum.MultiPoint || GeometryType == GeometryTypeEnum.Point)
					{ 
						// Points are enlarged only when the layer keeps its own renderer, so a
						// custom symbol keeps its set size.
						EnlargeSymbolForPointLayers(_featureLayer);
					}
				}

				// Kept before SetLayerRenderer swaps it, so ResetCustomSymbol can restore it
				// later. The stored reference shares any symbol enlarged above.
				_originalRenderer = _featureLayer.Renderer;

				SetLayerRenderer(_featureLayer, CustomSymbol);

				// After layer initialization, an update must be completed
				// to load graphics
				_featureLayer.UpdateCompleted += _featureLayer_UpdateCompleted;
			}
			else
			{
				// A failed layer still reports loaded so that project loading can finish. Its
				// Features stay empty.
				OnLoaded();
			}
		}

		private void _featureLayer_UpdateCompleted(object sender, EventArgs e)
		{
			_featureLayer.UpdateCompleted -= _featureLayer_UpdateCompleted;

			// TedFeature wrappers are built again from the graphics the service has loaded.
			_internalFeatures = _featureLayer.Graphics.Select(CreateFeature).ToList();
			// IsEmpty counts only features not deleted; a graphic with no deletor key counts as
			// not deleted.
			IsEmpty = !_featureLayer.Graphics.Any(x => !x.Attributes.ContainsKey(DeletorFieldName) || x.Attributes[DeletorFieldName] == null);

			OnLoaded();
		}
		
		private void _featureLayer_EndSaveEdits(object sender, EndEditEventArgs e)
		{
			// The lists are applied only once the save has ended, so Features keeps matching the
			// graphics held by the service layer.
			_internalFeatures.AddRange(_savingAdds);

			foreach (var feature in _savingHardDeletes)
			{
				_internalFeatures.Remove(feature);
			}

			IsEmpty = !_featureLayer.Graphics.Any(x => !x.Attributes.ContainsKey(DeletorFieldName) || x.Attributes[DeletorFieldName] == null);

			// Soft and hard deletes go out together as the old features, and Union drops a feature
			// found in both lists. The lists are read before the saved entries are taken off below.
			FireFeaturesChangedEvent(_pendingDeletes.Union(_savingHardDeletes), _savingAdds);
			_pendingAdds.RemoveAll(_savingAdds.Contains);
			_pendingDeletes.Clear();
			_pendingHardDeletes.RemoveAll(_savingHardDeletes.Contains);
			// Released last, so a SaveEdits waiting in its loop sees only what is still unsaved.
			_hasPendingSave = false;
		}

		private void _featureLayer_SaveEditsFailed(object sender, TaskFailedEventArgs e)
		{
			var featureLayer = (ArcGISLocalFeatureLayer) sender;

			var err = featureLayer.Service.Error?.Message ?? "-";

			LogManager.GetCurrentClassLogger().ErrorException(string.Format(Messages.M099, _project.Id, featureLayer.DisplayName, featureLayer.LayerInfo.HasZ, err), e.Error);

			// The pending lists are not cleared on failure, so the next SaveEdits brings the same
			// adds and deletes back.
			_hasPendingSave = false;

			SaveEditsFailed?.Invoke(this, EventArgs.Empty);
		}
		
		#endregion

		#region Protected members - Deleted features highlighting methods

		/// <summary>
		/// Virtual, so a derived layer can change how deleted features are drawn. The base builds
		/// the renderer from the current one.
		/// </summary>
		protected virtual void ShowDeletedFeaturesCore(ArcGISLocalFeatureLayer featureLayer, string deletorFieldName)
		{
			featureLayer.Renderer = CreateDeletedFeaturesRenderer(
				featureLayer.Renderer,
				CustomSymbol,
				deletorFieldName,
				false);
		}

		protected virtual void HideDeletedFeaturesCore(ArcGISLocalFeatureLayer featureLayer, string deletorFieldName)
		{
			featureLayer.Renderer = CreateDeletedFeaturesRenderer(
				featureLayer.Renderer,
				CustomSymbol,
				deletorFieldName,
				true);
		}

		#endregion

		#region Protected members - Custom symbol methods

		protected virtual void SetLayerRenderer(ArcGISLocalFeatureLayer featureLayer, CustomSymbol customSymbol)
		{
			// When the layer has a deletor field, the deleted-features renderer takes priority,
			// and the custom symbol is folded into it as the default symbol.
			if (CanShowDeletedFeatures())
			{
				// Randering deleted features: we have to keep the original renderer. We will play with ClassBreakRenderer
				// and DeletorFieldName.
				featureLayer.Renderer = CreateDeletedFeaturesRenderer(
					featureLayer.Renderer,
					customSymbol,
					DeletorFieldName,
					!ShowingDeletedFeatures);
			}
			else if (CustomSymbol != null)
			{
				// Rendering custom symbols: discard original renderer and overwrite with SimpleRenderer with custom symbol
				featureLayer.Renderer = new SimpleRenderer
				{
					Symbol = customSymbol.GetSymbol(),
				};
			}
		}

		protected virtual void ResetLayerRenderer(ArcGISLocalFeatureLayer featureLayer)
		{
			// With a null custom symbol, the symbol is read again from the original renderer, so
			// the deleted-state styling stays.
			featureLayer.Renderer = CanShowDeletedFeatures()
				? CreateDeletedFeaturesRenderer(_originalRenderer, null, DeletorFieldName, !ShowingDeletedFeatures)
				: _originalRenderer;
		}

		#endregion

		#region Helper methods

		protected virtual TedFeature CreateFeature(Graphic g)
		{
			return new TedFeature(g, this, _project);
		}

		private Geometry CreateValidGeometry(Geometry geometry)
		{
			// A clone is taken so the caller's geometry, which may still be shown by a draw tool,
			// is not changed.
			var g = Geometry.Clone(geometry);

			// ReSharper disable once SimpleIf
			if (LayerInfo.HasZ)
			{
				foreach (var mp in g.GetVertices(false).SelectMany(x => x).Where(x => double.IsNaN(x.Z)))
				{
					mp.Z = 0;
				}
			}
			else
			{
				foreach (var mp in g.GetVertices(false).SelectMany(x => x).Where(x => !double.IsNaN(x.Z)))
				{
					mp.Z = double.NaN;
				}
			}

			return g;
		}

		/// <summary>
		/// If the layer has FeatureTypeCode filled from project TOC (as opposed to mpk layer)
		/// and template prototype for this FeatureTypeCode exists, merge supplied feature attributes with prototypes.
		/// Feature attributes TAKE PRECEDENCE over prototypes.
		/// This allows feature type-specific presets like "permissions".
		/// </summary>
		/// <param name="attributes"></param>
		/// <param name="setEditorAttributes"></param>
		/// <returns></returns>
		private IDictionary<string, object> CreateAttributes(IDictionary<string, object> attributes, bool setEditorAttributes)
		{
			// Caller values come first. The system fields are added after them, and Add throws if
			// an editable key already has one of those names.
			var output = new Dictionary<string, object>(attributes.Count);

			foreach (var attribute in attributes.Where(x => IsEditableAttribute(x.Key)))
			{
				output.Add(attribute.Key, attribute.Value);
			}

			output.Add(_project.Configuration.CreatorFieldName, _project.Id);
			output.Add(_project.Configuration.CreatedFieldName, DateTime.Now);
			output.Add(_project.Configuration.FeatureTypeCodeFieldName, FeatureTypeCode);
			output.Add(_project.Configuration.LockFieldName, _project.Id);

			if (setEditorAttributes)
			{
				output.Add(_project.Configuration.EditorFieldName, _project.Id);
				output.Add(_project.Configuration.EditedFieldName, DateTime.Now);
			}

			var template = GetAttributePrototypeTemplate();
			if (template == null)
			{
				return output;
			}

			// Template values only fill keys that are still missing, so caller and system values
			// win. For example, a caller value of "A" for a field stays "A" even if the template
			// says "B".
			foreach (var templateAttribute in template.PrototypeAttributes)
			{
				if (!output.ContainsKey(templateAttribute.Key))
				{
					output.Add(templateAttribute.Key, templateAttribute.Value);
				}
			}

			return output;
		}

		/// <summary>
		/// Retrieves feature prototypes, if the layer is "linked" to feature type specific FeatureTypeCode and project server settings allows prototypes.
		/// If not, NULL is always returned.
		/// </summary>
		/// <returns></returns>
		private FeatureTemplate GetAttributePrototypeTemplate()
		{
			if (FeatureTypeCode.HasValue)
			{
				// The prototype for the feature type is preferred. If that type has no templates,
				// the first template of the layer is used.
				var featureType = LayerInfo.FeatureTypes.FirstOrDefault(x => x.Key.Equals(FeatureTypeCode.Value)).Value;
				if (featureType?.Templates != null && featureType.Templates.Any())
				{
					return featureType.Templates.First().Value;
				}
			}

			if (LayerInfo.Templates != null && LayerInfo.Templates.Any())
			{
				return LayerInfo.Templates.First().Value;
			}

			return null;
		}

		private void SetAttributes(TedFeature feature, IDictionary<string, object> attributes)
		{
			if (attributes == null || !attributes.Any())
			{
				return;
			}

			var fields = LayerInfo.Fields;
			var esriGraph = feature.GetUnderlyingEsriGraphic();

			foreach (var attribute in attributes)
			{
				// Attributes with no matching layer field are dropped without any error.
				var field = fields.FirstOrDefault(f => f.FieldName == attribute.Key);
				if (field == null)
				{
					continue;
				}

				// For mysterious reasons, the attributes needs to be converted.
				// FieldTypeConverterConverter is not exported by the external libs so that we can't do a correct job.
				var value = ConvertAttributeValue(attribute.Value, field.Type);

				if (!esriGraph.Attributes.ContainsKey(attribute.Key))
				{
					esriGraph.Attributes.Add(attribute.Key, value);
				}
				else
				{
					esriGraph.Attributes[attribute.Key] = value;
				}
			}
		}

		/// <summary>
		/// The value is coerced to the CLR type of the field. For example, an Integer field given
		/// the string "5" stores 5 as an int. A failed conversion throws from Convert, and other
		/// field types pass through as they are.
		/// </summary>
		private object ConvertAttributeValue(object value, Field.FieldType type)
		{
			if (value == null)
			{
				return null;
			}

			if (type == Field.FieldType.String)
			{
				return Convert.ToString(value);
			}

			if (type == Field.FieldType.Double)
			{
				return Convert.ToDouble(value);
			}

			if (type == Field.FieldType.SmallInteger)
			{
				return Convert.ToInt16(value);
			}

			if (type == Field.FieldType.Integer)
			{
				return Convert.ToInt32(value);
			}

			if (type == Field.FieldType.Date)
			{
				return Convert.ToDateTime(value);
			}

			if (type == Field.FieldType.Single)
			{
				return Convert.ToSingle(value);
			}

			return value;
		}

		private GeometryTypeEnum GetGeometryType(GeometryTypeEnum geometryType)
		{
			if (_featureLayer.InitializationFailure != null)
			{
				return geometryType;
			}

			var geometry = _featureLayer.LayerInfo.GeometryType;

			// Text and label layers keep the geometry type from the package, but they must be
			// point layers in the service.
			if (geometryType == GeometryTypeEnum.Text || geometryType == GeometryTypeEnum.CartographyLabels)
			{
				if (geometry != ESRI.ArcGIS.Client.Tasks.GeometryType.Point)
				{
					throw new InvalidDataException(
						$"{_featureLayer.DisplayName} layer is declared as textual layer, but is has {geometry} geometry type!");
				}

				return geometryType;
			}

			switch (geometry)
			{
				case ESRI.ArcGIS.Client.Tasks.GeometryType.Point:
					return GeometryTypeEnum.Point;
				case ESRI.ArcGIS.Client.Tasks.GeometryType.MultiPoint:
					return GeometryTypeEnum.MultiPoint;
				case ESRI.ArcGIS.Client.Tasks.GeometryType.Polyline:
					return GeometryTypeEnum.Line;
				case ESRI.ArcGIS.Client.Tasks.GeometryType.Polygon:
					return GeometryTypeEnum.Fill;

				default:
					throw new NotSupportedException($"Unsupported geometry type conversion {geometry}!");
			}
		}

		private IRenderer CreateDeletedFeaturesRenderer(IRenderer renderer, CustomSymbol customSymbol, string deletorFieldName, bool hideDeletedFeatures)
		{
			// The custom symbol wins. Otherwise the symbol is taken from the renderer, and for a
			// unique-value renderer it is the entry matching FeatureTypeCode, falling back to the
			// default symbol.
			var symbol = customSymbol?.GetSymbol();
			if (symbol == null)
			{
				// Get Symbol from renderer.
				switch (renderer)
				{
					case SimpleRenderer simple:
						symbol = simple.Symbol;
						break;

					case ClassBreaksRenderer breakRenderer:
						symbol = breakRenderer.DefaultSymbol;
						break;

					case UniqueValueRenderer uniqueRenderer:
						var valueInfo = uniqueRenderer.Infos.FirstOrDefault(x => x.Value.Equals(FeatureTypeCode));
						if (valueInfo == null)
						{
							if (uniqueRenderer.DefaultSymbol == null)
							{
								throw new NotSupportedException($"Layer {_featureLayer.DisplayName} (FeatureTypeCod={FeatureTypeCode}) has invalid UniqueValueRenderer! There is no UniqueValueInfo and no DefaultSymbol defined in the renderer.");
							}

							symbol = uniqueRenderer.DefaultSymbol;
						}
						else
						{
							symbol = valueInfo.Symbol;
						}

						break;
				}
			}

			// Any non-null deletor value inside the int range gets the deleted symbol. A null
			// deletor uses the default symbol, so features not deleted draw normally.
			if (symbol != null)
			{
				var newClassRenderer = new ClassBreaksRenderer
				{
					// We assume that the feature layer has a DELETOR field (checked in ShowDeletedFeatures method).
					// We could have the graphics a local attribute as well. Don't know what's better...
					Field = deletorFieldName,
				};

				// Integer min and max value
				newClassRenderer.Classes.Add(new ClassBreakInfo
				{
					MinimumValue = int.MinValue,
					MaximumValue = int.MaxValue,
					Symbol = GetDeletedFeaturesSymbol(symbol, hideDeletedFeatures),
					Label = LegendItemViewModel.DeletedFeaturesLegendItemLabel,
				});

				// Useful in case DELETOR has unexpected value
				newClassRenderer.DefaultSymbol = symbol;

				return newClassRenderer;
			}

			// If no symbol can be found, the renderer is returned unchanged and deleted features
			// are not told apart.
			return renderer;
		}

		/// <summary>
		/// Transforms default layer symbol to symbol used to render "deleted" features.
		/// Default symbol is mostly user-defined in DOTAZNIKY or by layer creator in GIS desktop.
		/// For the most convenient symbology visualization ("gray" symbols), the output symbol gets its color and outline
		/// completely overwritten to default color and outline.
		/// e.g. thus "deleted" graphic features has always gray symbol.
		/// A must - say, TED symbols have much wider variability in meaning and appearance than just symbol colors, and
		/// the only way is to _tint = recolor_ supplied symbol to the most appropriate uniform outfit.
		/// </summary>
		/// <param name="defaultSymbol">Symbol rendering the most of features (not the "deleted" features).</param>
		/// <param name="hideDeletedFeatures">TRUE if deleted features should be visually "hidden". Since geometry can't be "partially" visible, but only completely invisible, this flag must be handled manually. FALSE if deleted features should be visually "shown".</param>
		/// <returns>Color-convertable deleted features symbol.</returns>
		private static Symbol GetDeletedFeaturesSymbol(Symbol defaultSymbol, bool hideDeletedFeatures)
		{
			// Hiding means a transparent color, because a single class cannot be made partly
			// invisible.
			var deletedColor = hideDeletedFeatures ? Brushes.Transparent : DeletedFeaturesBrush;
			var deletedFillColor = hideDeletedFeatures ? Brushes.Transparent : DeletedFeaturesFillBrush;

			if (defaultSymbol is SimpleMarkerSymbol markerSymbol1)
			{
				// A copy is made through JSON, so the default symbol shared by features not
				// deleted is left as it is.
				var newSymbol = (SimpleMarkerSymbol) SimpleMarkerSymbol.FromJson(markerSymbol1.ToJson());
				newSymbol.Color = deletedColor;
				return newSymbol;
			}

			if (defaultSymbol is ESRI.ArcGIS.Client.FeatureService.Symbols.SimpleMarkerSymbol markerSymbol2)
			{
				var newSymbol = (ESRI.ArcGIS.Client.FeatureService.Symbols.SimpleMarkerSymbol) ESRI.ArcGIS.Client.FeatureService.Symbols.SimpleMarkerSymbol.FromJson(markerSymbol2.ToJson());

				if (hideDeletedFeatures)
				{
					// The outline width is zeroed as well, so no leftover outline is drawn when
					// hidden.
					newSymbol.OutlineThickness = 0;
				}

				newSymbol.OutlineColor = deletedColor;
				newSymbol.Color = deletedColor;
				return newSymbol;
			}

			if (defaultSymbol is SimpleLineSymbol lineSymbol1)
			{
				var newSymbol = (SimpleLineSymbol) SimpleLineSymbol.FromJson(lineSymbol1.ToJson());
				newSymbol.Color = deletedColor;
				return newSymbol;
			}

			if (defaultSymbol is ESRI.ArcGIS.Client.FeatureService.Symbols.SimpleLineSymbol lineSymbol2)
			{
				var newSymbol = (ESRI.ArcGIS.Client.FeatureService.Symbols.SimpleLineSymbol) ESRI.ArcGIS.Client.FeatureService.Symbols.SimpleLineSymbol.FromJson(lineSymbol2.ToJson());
				newSymbol.Color = deletedColor;
				return newSymbol;
			}

			if (defaultSymbol is SimpleFillSymbol fillSymbol1)
			{
				var newSymbol = (SimpleFillSymbol) SimpleFillSymbol.FromJson(fillSymbol1.ToJson());
				newSymbol.Fill = deletedFillColor;
				newSymbol.BorderBrush = deletedColor;
				return newSymbol;
			}

			if (defaultSymbol is ESRI.ArcGIS.Client.FeatureService.Symbols.SimpleFillSymbol fillSymbol2)
			{
				var newSymbol = (ESRI.ArcGIS.Client.FeatureService.Symbols.SimpleFillSymbol) ESRI.ArcGIS.Client.FeatureService.Symbols.SimpleFillSymbol.FromJson(fillSymbol2.ToJson());
				newSymbol.Fill = deletedFillColor;
				newSymbol.BorderBrush = deletedColor;
				return newSymbol;
			}

			// A picture cannot be recolored, so a small diamond in the deleted color is drawn in
			// its place.
			if (defaultSymbol is PictureMarkerSymbol || defaultSymbol is ESRI.ArcGIS.Client.FeatureService.Symbols.PictureMarkerSymbol)
			{
				return new SimpleMarkerSymbol
				{
					Color = deletedColor, 
					Style = SimpleMarkerSymbol.SimpleMarkerStyle.Diamond,
					Size = 2,
				};
			}

			return defaultSymbol;
		}

		private void EnlargeSymbolForPointLayers(ArcGISLocalFeatureLayer featureLayer)
		{
			var renderer = featureLayer.Renderer;

			// Get Symbol from renderer.
			switch (renderer)
			{
				case SimpleRenderer simple:
					// The casts assume a point layer with marker symbols. A null DefaultSymbol
					// casts to null and the switch below then does nothing.
					EnlargeMarkerSymbol((MarkerSymbol) simple.Symbol);
					break;

				case ClassBreaksRenderer classRenderer:
					// ReSharper disable once PossibleNullReferenceException
					EnlargeMarkerSymbol((MarkerSymbol) classRenderer.DefaultSymbol);
					foreach (var info in classRenderer.Classes)
					{
						EnlargeMarkerSymbol((MarkerSymbol) info.Symbol);
					}

					break;

				case UniqueValueRenderer uniqueRenderer:
					EnlargeMarkerSymbol((MarkerSymbol) uniqueRenderer.DefaultSymbol);
					foreach (var info in uniqueRenderer.Infos)
					{
						EnlargeMarkerSymbol((MarkerSymbol) info.Symbol);
					}

					break;
			}
		}

		private void EnlargeMarkerSymbol(MarkerSymbol markerSymbol)
		{
			switch (markerSymbol)
			{
				case SimpleMarkerSymbol smpl:
				{
					// Each marker is enlarged 1.3 times, so a size of 10 becomes 13. This runs
					// once for each Initialized.
					smpl.Size *= 1.3;
					return;
				}
				case ESRI.ArcGIS.Client.FeatureService.Symbols.SimpleMarkerSymbol smpl:
				{
					smpl.Size *= 1.3;
					return;
				}

				case PictureMarkerSymbol pict:
				{
					pict.Height *= 1.3;
					pict.Width *= 1.3;
					return;
				}
				case ESRI.ArcGIS.Client.FeatureService.Symbols.PictureMarkerSymbol pict:
				{
					pict.Height *= 1.3;
					pict.Width *= 1.3;
					return;
				}
			}
		}

		private bool IsSymbolValidForLayerType(CustomSymbol symbol, GeometryTypeEnum geometryType)
		{
			switch (geometryType)
			{
				// MultiPoint shares the value of Text, so a multipoint layer takes a font symbol.
				case GeometryTypeEnum.Point:
					return symbol is CustomMarkerSymbol;
				case GeometryTypeEnum.Line:
					return symbol is CustomLineSymbol;
				case GeometryTypeEnum.Fill:
					return symbol is CustomFillSymbol;
				case GeometryTypeEnum.Text:
				case GeometryTypeEnum.CartographyLabels:
					return symbol is CustomFontSymbol;
				default:
					return false;
			}
		}

		private void PerformSelectionByObjectId(IList<object> oids, bool select)
		{
			if (oids == null || !oids.Any())
			{
				return;
			}

			// Better performance
			var activeLayerFeatures = Features.Where(x => oids.Contains(x.ObjectId));
			PerformSelectionByFeatures(activeLayerFeatures, select);
		}

		private void PerformSelectionByFeatures(IEnumerable<TedFeature> featuresToSelect, bool select)
		{
			var doSelectionChangedEvent = false;

			foreach (var f in featuresToSelect)
			{
				// A change happens only when the state differs. Deleted features can be unselected
				// but never selected.
				if (f.IsSelected != select && (!select || !f.IsDeleted))
				{
					doSelectionChangedEvent = true;

					// Get the underlying ESRI graphic
					var graph = f.GetUnderlyingEsriGraphic();

					if (select)
					{
						graph.Select();
						_selectedFeatures.Add(f);
					}
					else
					{
						graph.UnSelect();
						_selectedFeatures.Remove(f);
					}
				}
			}

			if (doSelectionChangedEvent)
			{
				FireEvent(SelectionChanged);
			}
		}

		private void FireEvent(EventHandler handler)
		{
			handler?.Invoke(this, new EventArgs());
		}

		private void FireFeaturesChangedEvent(IEnumerable<TedFeature> oldFeatures, IEnumerable<TedFeature> newFeatures)
		{
			FeaturesChanged?.Invoke(this, new FeaturesChangedEventArgs(oldFeatures, newFeatures, ShowingDeletedFeatures, DeletorFieldName));
		}

		private string GetLayerSymbologyUniqueId(ProjectTocLayerDTO projectLayer, ProjectLayerMpkDTO mpkProjectLayer)
		{
			if (projectLayer.FeatureTypeCode != 0)
			{
				// Unique layer id is composed of mpk filename + layer uid + featuretypecode.
				return $"{mpkProjectLayer.FileName}\\{mpkProjectLayer.Uid}\\{projectLayer.FeatureTypeCode}";
			}

			// Unique layer id is composed of mpk filename + layer uid + toclayername.
			return mpkProjectLayer.FileName + "\\" + mpkProjectLayer.Uid + "\\" + projectLayer.Name;
		}

		private string GetEditingLockedFeatureExceptionMessage(TedFeature feature)
		{
			var builder = new System.Text.StringBuilder("You cannot edit feature that is locked by other than current changeset!");
			builder.AppendLine();
			builder.AppendLine("Layer: " + DisplayName);
			builder.AppendLine($"OBJECTID: {feature.ObjectId}");
			builder.AppendLine($"Current project Id: {_project.Id}");
			builder.AppendLine($"LOCK value: {feature.Attributes[_project.Configuration.LockFieldName]}");
			return builder.ToString();
		}

		/// <summary>
		/// Evaluates whether given attribute name can be edited (changed) by user.
		/// </summary>
		/// <param name="attributeName"></param>
		/// <returns></returns>
		private bool IsEditableAttribute(string attributeName)
		{
			if (attributeName == LayerInfo.GlobalIdField)
			{
				return false;
			}

			if (attributeName == LayerInfo.ObjectIdField)
			{
				return false;
			}

			if (attributeName == LayerInfo.TypeIdField)
			{
				return false;
			}

			if (attributeName == _project.Configuration.CreatorFieldName)
			{
				return false;
			}

			if (attributeName == _project.Configuration.CreatedFieldName)
			{
				return false;
			}

			if (attributeName == _project.Configuration.DeletedFieldName)
			{
				return false;
			}

			if (attributeName == _project.Configuration.DeletorFieldName)
			{
				return false;
			}

			if (attributeName == _project.Configuration.EditedFieldName)
			{
				return false;
			}

			if (attributeName == _project.Configuration.EditorFieldName)
			{
				return false;
			}

			if (attributeName == _project.Configuration.FeatureTypeCodeFieldName)
			{
				return false;
			}

			if (attributeName == _project.Configuration.LockFieldName)
			{
				return false;
			}

			if (attributeName == _project.Configuration.GuidFieldName)
			{
				return false;
			}

			return true;
		}

		#endregion

		#region Disposable

		protected override void Dispose(bool disposing)
		{
			if (_disposed)
			{
				return;
			}

			if (disposing)
			{
				// ESRI internally does not detach own event handlers from children instances passed to a static methods of their own (X.FromJson(Y)) !!!

				_featureLayer.Initialized -= _featureLayer_Initialized;
				_featureLayer.UpdateCompleted -= _featureLayer_UpdateCompleted;
				_featureLayer.SaveEditsFailed -= _featureLayer_SaveEditsFailed;
				_featureLayer.EndSaveEdits -= _featureLayer_EndSaveEdits;

				_featureLayer = null;

				foreach (var item in Features)
				{
					item.Dispose();
				}

				_internalFeatures.Clear();
				_selectedFeatures.Clear();

				// New empty lists are set, so Features and SelectedFeatures stay non-null after
				// dispose.
				_internalFeatures = new List<TedFeature>();
				_selectedFeatures = new List<TedFeature>();

				LayerInfo = null;
				_originalRenderer = null;
			}

			base.Dispose(disposing);

			_disposed = true;
		}

		#endregion
	}
}
