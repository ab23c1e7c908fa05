/*
 * The view model for a floating panel that finds features of one feature layer whose attributes
 * match chosen field values, then selects them. Init takes a TOC layer and an optional template
 * feature, clears any earlier state, and builds one grid row per field, ticking the rows saved in
 * user preferences for that layer. A row change, the OnlyFromSelected switch or, when that switch
 * is on, a layer selection change reruns FilterFeatures. FilterFeatures rebuilds FilteredFeatures
 * in place. _suppressFeaturesFiltering blocks those reruns during bulk work. ClearProperties saves
 * the ticked rows and detaches the handlers on close, on project close and on re-init.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Editors.Helpers;
using DevExpress.Xpf.Ribbon.Customization;
using ESRI.ArcGIS.Client;
using ESRI.ArcGIS.Client.Geometry;
using Welnevel.Ted.Editor.Assets;
using Welnevel.Ted.Editor.Docking;
using Welnevel.Ted.Editor.Helpers;
using Welnevel.Ted.Editor.Managers.Projects;
using Welnevel.Ted.Editor.Settings;
using Welnevel.Ted.Editor.Widgets.MapWindow;


namespace Welnevel.Ted.Editor.Widgets.Tools.Selection.ByAttributes
{
	[SuppressMessage("ReSharper", "ExplicitCallerInfoArgument")]
	public class SelectionByAttributesViewModel : BasePanelViewModel
	{
		TocLayerViewModel _tocLayer;
		ObservableCollection<AttributeEditGridModel> _attributes;
		ObservableCollection<TedFeature> _filteredFeatures;
		DelegateCommand _selectCommand;
		readonly IMapControl _mapControl;
		readonly IProjectManager _projectManager;
		TedFeatureLayer _featureLayer;
		bool _onlyFromSelected;
		/// <summary>
		/// This is set around batch operations so that per-row PropertyChanged and layer
		/// SelectionChanged events do not refilter once per change.
		/// </summary>
		bool _suppressFeaturesFiltering;
		DelegateCommand _toggleIsCheckedCommand;

		public TocLayerViewModel TocLayer
		{
			get { return _tocLayer; }
			private set
			{
				_tocLayer = value;
				RaisePropertyChanged(() => TocLayer);
			}
		}

		public ObservableCollection<AttributeEditGridModel> Attributes
		{
			get { return _attributes; }
			set
			{
				_attributes = value;
				RaisePropertyChanged(() => Attributes);
			}
		}

		public bool OnlyFromSelected
		{
			get { return _onlyFromSelected; }
			set
			{
				_onlyFromSelected = value;
				RaisePropertyChanged(() => OnlyFromSelected);
				if (_featureLayer != null)
				{
					FilterFeatures(_featureLayer, value);
				}
			}
		}

		public bool IsConditionSetUp
		{
			// A condition exists once at least one row is ticked; unticked rows play no part in
			// filtering.
			get { return Attributes.Any(x => x.IsSelected); }
		}

		public ObservableCollection<TedFeature> FilteredFeatures
		{
			get { return _filteredFeatures; }
			set
			{
				_filteredFeatures = value;
				RaisePropertyChanged(() => FilteredFeatures);
			}
		}

		public int FilteredFeaturesCount
		{
			get { return FilteredFeatures.Count; }
		}

		public string FilteredFeaturesText
		{
			get
			{
				// The text has three forms by count: 1; 2 to 4 (M011); and 0 or 5 and more (M012).
				// For example, 3 uses M011, and 0 or 7 uses M012.
				if (FilteredFeaturesCount == 1) return Messages.M010;
				if (FilteredFeaturesCount > 1 && FilteredFeaturesCount < 5)
				{
					return string.Format(Messages.M011, FilteredFeaturesCount);
				}
				return string.Format(Messages.M012, FilteredFeaturesCount);
			}
		}

		public SelectionByAttributesViewModel(IMapControl mapControl, IProjectManager projectManager) : base(Messages.SelectionByAttributes, PanelPosition.Float)
		{
			_mapControl = mapControl;
			_projectManager = projectManager;
			_projectManager.ProjectClosing += async (s, e) => await ClearProperties();
			Attributes = new ObservableCollection<AttributeEditGridModel>();
			// These derived properties have no setters, so their change notices are raised from
			// the collection events.
			Attributes.CollectionChanged += (s, e) => RaisePropertyChanged(() => IsConditionSetUp);
			FilteredFeatures = new ObservableCollection<TedFeature>();
			FilteredFeatures.CollectionChanged += (s, e) => RaisePropertiesChanged(() => FilteredFeaturesCount, () => FilteredFeaturesText);
		}

		protected override async void Init(params object[] initParams)
		{
			if (initParams == null || initParams.Length < 1)
			{
				throw new ArgumentException(@"Invalid initialization parameters for SelectionByAttributesViewModel!", "initParams");
			}
			var tocLayer = initParams[0] as TocLayerViewModel;
			if (tocLayer == null)
			{
				throw new ArgumentOutOfRangeException("initParams", @"Invalid initialization parameters for SelectionByAttributesViewModel!");
			}

			// Clearing first saves the ticks for the previous layer and unhooks it when the panel
			// is reused.
			await ClearProperties();
			// An optional second parameter supplies a feature whose values prefill the grid.
			var feature = initParams.Length > 1 ? initParams[1] as TedFeature : null;

			_featureLayer = tocLayer.TedLayer as TedFeatureLayer;
			if (_featureLayer == null)
			{
				throw new InvalidOperationException("Selection by attributes panel can be shown only for ArcGISLocalFeatureLayer!");
			}
			_featureLayer.SelectionChanged += _featureLayer_SelectionChanged;
			TocLayer = tocLayer;

			await CreateAttributesModel(_featureLayer.LayerUniqueId ,feature);
		}

		protected override async void OnClosed()
		{
			await ClearProperties();
		}

		public DelegateCommand SelectCommand
		{
			// The command is enabled only with a condition, at least one match and a selectable
			// layer.
			get { return _selectCommand ?? (_selectCommand = new DelegateCommand(SelectFeatures, () => IsConditionSetUp && FilteredFeaturesCount > 0 && TocLayer.IsSelectable)); }
		}

		public DelegateCommand ToggleIsAllCheckedCommand
		{
			get { return _toggleIsCheckedCommand ?? (_toggleIsCheckedCommand = new DelegateCommand(ToggleAllIsChecked)); }
		}

		async Task CreateAttributesModel(string layerUniqueId, TedFeature feature)
		{
			// These are the names of rows ticked last time for this layer, as saved by
			// ClearProperties.
			IList<string> selectedColumns = (await UserPreferences.LoadSelectedFeatureAttributes(layerUniqueId)).ToList();
			foreach (Field field in _featureLayer.LayerInfo.Fields)
			{
				// The deletor and deleted fields never get a row.
				if (field.FieldName == _projectManager.CurrentProject.Configuration.DeletorFieldName
					|| field.FieldName == _projectManager.CurrentProject.Configuration.DeletedFieldName)
				{
					continue;
				}

				// Without a template feature every row starts as null, which, once ticked, matches
				// empty attributes.
				object value = feature != null ? feature.Attributes[field.FieldName] : null;
				var attributeModel = new AttributeEditGridModel(field, value, selectedColumns.Contains(field.FieldName));
				attributeModel.PropertyChanged += attributeModel_PropertyChanged;
				Attributes.Add(attributeModel);
			}
			FilterFeatures(_featureLayer, OnlyFromSelected);
		}

		void SelectFeatures()
		{
			// Clearing and setting the selection can raise SelectionChanged; the flag stops those
			// events from refiltering the list being selected.
			_suppressFeaturesFiltering = true;
			// Selection is exclusive: every selectable layer in the project is cleared first.
			foreach (TedFeatureLayer layer in _projectManager.CurrentProject.SelectableLayers)
			{
				layer.ClearSelection();
			}

			string objectIdField = _featureLayer.LayerInfo.ObjectIdField;
			IEnumerable<object> ids = FilteredFeatures.Select(x => x.Attributes[objectIdField]);
			_featureLayer.SelectFeaturesByObjectId(ids);

			_mapControl.ZoomToAsync(EsriUtils.GetExtent(FilteredFeatures.Select(x => x.Geometry).ToList()), true);
			_suppressFeaturesFiltering = false;
		}

		void FilterFeatures(TedFeatureLayer featureLayer, bool onlyFromSelected)
		{
			// The list is cleared and refilled in place, not replaced, so the CollectionChanged
			// handler from the constructor stays attached.
			FilteredFeatures.Clear();
			if (Attributes.Any(x => x.IsSelected))
			{
				FilteredFeatures.AddRange(FilterLayer(featureLayer, Attributes.Where(x => x.IsSelected), onlyFromSelected));
			}
		}

		IEnumerable<TedFeature> FilterLayer(TedFeatureLayer featureLayer, IEnumerable<AttributeEditGridModel> attributes, bool onlyFromSelected)
		{
			// The source is materialized once; the Where clauses below only chain lazily and run
			// when AddRange enumerates the result.
			IEnumerable<TedFeature> toBeFiltered = (onlyFromSelected ? featureLayer.SelectedFeatures : featureLayer.Features).ToList();
			foreach (var attribute in attributes)
			{
				string name = attribute.AttributeName;
				object value = attribute.AttributeValue;
				var textValue = value as string;
				// An empty value means "attribute is empty": null for any type, plus the empty
				// string for string fields.
				if(value == null || (attribute.AttributeType == typeof(string) && string.IsNullOrEmpty(textValue)))
				{
					toBeFiltered = attribute.AttributeType == typeof(string)
						? toBeFiltered.Where(feature => feature.Attributes[name] == null || string.Empty.Equals(feature.Attributes[name]))
						: toBeFiltered.Where(feature => feature.Attributes[name] == null);
					continue;
				}
				// Dates are compared by their Date part only, so 14:30 and 09:00 on the same day
				// match.
				var date = value as DateTime?;
				if (date.HasValue)
				{
					toBeFiltered = toBeFiltered
						.Where(feature =>  {
											var featureDate = feature.Attributes[name] as DateTime?;

											return featureDate.HasValue && featureDate.Value.Date == date.Value.Date;

						});
				}
				else
				{

					// Any other value needs an exact Equals, so a boxed int 5 does not match a
					// boxed long 5.
					toBeFiltered = toBeFiltered.Where(feature => (value).Equals(feature.Attributes[name]));
				}
			}
			
			// Deleted features never match.
			return toBeFiltered.Where(feature => !feature.IsDeleted);
		}

		void ToggleAllIsChecked()
		{
			if (_featureLayer == null)
			{
				return;
			}
			_suppressFeaturesFiltering = true;
			// If any row is ticked, all rows are unticked; otherwise all are ticked. Filtering
			// then runs once instead of once per row.
			bool isAnyChecked = Attributes.Any(x => x.IsSelected);
			Attributes.ForEach(x => x.IsSelected = !isAnyChecked);
			FilterFeatures(_featureLayer, OnlyFromSelected);
			_suppressFeaturesFiltering = false;
		}

		async Task ClearProperties()
		{
			// Ticks are saved only for a layer with an id, so CreateAttributesModel can restore
			// them next time.
			if (_featureLayer != null && !string.IsNullOrEmpty(_featureLayer.LayerUniqueId))
			{
				await UserPreferences.SaveSelectedFeatureAttributes(_featureLayer.LayerUniqueId, Attributes.Where(x => x.IsSelected).Select(x => x.AttributeName));
			}
			// Handlers are detached before clearing so removed rows can no longer trigger
			// filtering.
			Attributes.ForEach(x => x.PropertyChanged -= attributeModel_PropertyChanged);
			Attributes.Clear();
			FilteredFeatures.Clear();
			TocLayer = null;
			if (_featureLayer != null)
			{
				_featureLayer.SelectionChanged -= _featureLayer_SelectionChanged;
				_featureLayer = null;
			}
		}

		void attributeModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			RaisePropertyChanged(() => IsConditionSetUp);
			// Changes made during ToggleAllIsChecked skip filtering here; it filters once itself.
			if (!_suppressFeaturesFiltering)
			{
				FilterFeatures(_featureLayer, OnlyFromSelected);
			}
		}

		void _featureLayer_SelectionChanged(object sender, EventArgs e)
		{
			// A layer selection change only matters when filtering from the selected features.
			if (OnlyFromSelected && !_suppressFeaturesFiltering)
			{
				FilterFeatures(_featureLayer, OnlyFromSelected);
			}
		}
	}
}
