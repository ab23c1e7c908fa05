/*
 * Models one layer row in the validation error tree, built from the validation results for that
 * layer. Results are grouped by feature GUID into ValidationErrorFeatureModel rows, each filled
 * with ValidationErrorModel rows. For a TOC feature layer the build waits until the layer has
 * loaded, so that features can be looked up on the map. Visibility pushes down to the feature rows
 * and then makes the parent group recompute its state. Once the rows are built, the
 * unresolved-error counts are raised here and on every ancestor group.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using DevExpress.Xpf.Editors.Helpers;
using DevExpress.Xpf.Ribbon.Customization;
using ESRI.ArcGIS.Client.Geometry;
using Welnevel.Ted.Common.Models;
using Welnevel.Ted.Editor.Managers.Projects;
using Welnevel.Ted.Editor.Widgets.MapWindow;

namespace Welnevel.Ted.Editor.Widgets.Validations
{
    public class ValidationErrorLayerModel : ValidationErrorItemModel
    {
        private bool? _isVisible;
        /// <summary>
        /// Guards the setter against being re-entered while a change spreads to children and the
        /// parent.
        /// </summary>
        private bool _reEntranceCheck;

        private readonly IMapControl _mapControl;
        private readonly ValidationErrorGroupItemModel _parentGroup;
        private readonly TedFeatureLayer _featureLayer;
        /// <summary>
        /// Kept so the build can run later, when the feature layer finishes loading.
        /// </summary>
        private readonly IEnumerable<ValidationResultDTO> _errors;

        public TocLayerViewModel TocLayer { get; private set; }

        public ObservableCollection<ValidationErrorFeatureModel> Features { get; private set; }

        public IEnumerable<ValidationErrorModel> Errors
        {
            // Flattens the errors of all feature rows, read anew on each call.
            get { return Features.SelectMany(x => x.Errors); }
        }

        public override bool? IsVisible
        {
            get { return _isVisible; }
            set
            {
                if (_isVisible == value || _reEntranceCheck)
                    return;

                _reEntranceCheck = true;
                _isVisible = value;
                RaisePropertyChanged(() => IsVisible);

                // Null is passed on as well; the group base, by contrast, pushes only definite
                // values.
                Features.ForEach(e => e.IsVisible = value);
                
                // The parent recomputes from all its children, so hiding one layer among visible
                // ones turns the group to null.
                if(_parentGroup != null)
                    _parentGroup.IsVisible = _parentGroup.DetermineIsVisibleState();

                _reEntranceCheck = false;
            }
        }

        /// <summary>
        /// Example: an unresolved warning that is not local counts here and in
        /// UnresolvedErrorsWithoutLocalCount, but not in the two WithoutWarnings counts.
        /// </summary>
        public int UnresolvedErrorsCount
        {
            get { return Errors.Count(x => !x.ErrorDetail.IsResolved); }
        }

        public int UnresolvedErrorsWithoutWarningsCount
        {
            get { return Errors.Count(x => !x.ErrorDetail.IsResolved && !x.ErrorDetail.IsWarning); }
        }

        public int UnresolvedErrorsWithoutLocalCount
        {
            get { return Errors.Count(x => !x.ErrorDetail.IsResolved && !x.ErrorDetail.IsLocal); }
        }

        public int UnresolvedErrorsWithoutWarningsAndLocalCount
        {
            get { return Errors.Count(x => !x.ErrorDetail.IsResolved && !x.ErrorDetail.IsWarning && !x.ErrorDetail.IsLocal); }
        }

        public bool IsReferential { get; private set; }

        // layers that are in TOC
        public ValidationErrorLayerModel(TocLayerViewModel tocLayer, ValidationErrorGroupItemModel parentGroup, IEnumerable<ValidationResultDTO> errors, IMapControl mapControl, Project project)
            : base(tocLayer.Name, parentGroup)
        {
            TocLayer = tocLayer;
            Features = new ObservableCollection<ValidationErrorFeatureModel>();
            // Layers that cannot be edited are marked referential; group rows combine this flag
            // over their children.
            IsReferential = !tocLayer.CanBeEditable;

            _parentGroup = parentGroup;
            // Null when the TOC layer is not a TedFeatureLayer; in that case no feature rows are
            // built at all.
            _featureLayer = tocLayer.TedLayer as TedFeatureLayer;
            _errors = errors;
            _isVisible = false;
            _mapControl = mapControl;

            if (_featureLayer != null)
            {
                // Features can only be matched once the layer has loaded, so an unloaded layer
                // defers the build to its Loaded event.
                if (_featureLayer.IsLoaded)
                    InitFeaturesAndErrors(_errors);
                else
                    _featureLayer.Loaded += _featureLayer_Loaded;
            }
        }

        // layers that are not in TOC
        public ValidationErrorLayerModel(int featureTypeCode, ValidationErrorGroupItemModel parentGroup, IMapControl mapControl, IEnumerable<ValidationResultDTO> errors)
            : base(featureTypeCode.ToString(CultureInfo.InvariantCulture), parentGroup)
        {
            // TocLayer and the feature layer stay null here, so every feature row is built from
            // its GUID and IsReferential stays false; the caption is the code in invariant digits,
            // e.g. 1234 gives "1234".
            Features = new ObservableCollection<ValidationErrorFeatureModel>();
            _parentGroup = parentGroup;
            _isVisible = false;
            _errors = errors;
            _mapControl = mapControl;

            InitFeaturesAndErrors(_errors);
        }

        private void _featureLayer_Loaded(object sender, EventArgs e)
        {
            // Unsubscribes before building, so the build runs only once.
            _featureLayer.Loaded -= _featureLayer_Loaded;
            InitFeaturesAndErrors(_errors);
        }

        private void InitFeaturesAndErrors(IEnumerable<ValidationResultDTO> errors)
        {
            var features = new List<ValidationErrorFeatureModel>();

            // One feature row per distinct FeatureGuid, holding all results for that GUID.
            foreach (IGrouping<Guid, ValidationResultDTO> errorsByFeature in errors.GroupBy(e => e.FeatureGuid))
            {
                // Without a feature layer, or when no feature matches the GUID, the row falls back
                // to the GUID-only constructor.
                var feature = _featureLayer != null ? Helpers.EsriUtils.GetFeatureByGlobalId(_featureLayer, errorsByFeature.Key) : null;
                var featureModel = feature != null
                                 ? new ValidationErrorFeatureModel(feature, TocLayer, this)
                                 : new ValidationErrorFeatureModel(errorsByFeature.Key, this);

                // Errors inside a feature row are listed by Description.
                foreach (ValidationResultDTO error in errorsByFeature.OrderBy(x => x.Description))
                    featureModel.Errors.Add(new ValidationErrorModel(error, feature, this, featureModel, _mapControl));

                features.Add(featureModel);
            }

            // Found features come first (false sorts before true), then by ObjectId, then by
            // caption; e.g. object ids 7 and 3 plus a GUID-only row end up as 3, 7, then the GUID
            // row, and GUID-only rows among themselves sort by GUID text.
            Features.AddRange(features.OrderBy(x => !x.HasErroredFeature).ThenBy(x => x.ObjectId).ThenBy(x => x.Caption));

            // The counts have no change events of their own, so they are raised after the build,
            // here and on each ancestor group.
            RaiseGroupPropertyChanged(() => UnresolvedErrorsCount);
            RaiseGroupPropertyChanged(() => UnresolvedErrorsWithoutWarningsCount);
            RaiseGroupPropertyChanged(() => UnresolvedErrorsWithoutLocalCount);
            RaiseGroupPropertyChanged(() => UnresolvedErrorsWithoutWarningsAndLocalCount);
        }

        public void RaiseGroupPropertyChanged<T>(System.Linq.Expressions.Expression<System.Func<T>> groupPropertyExpression)
        {
            RaisePropertyChanged(groupPropertyExpression);

            // The parent raises a change for the same property name, which the group base also
            // defines.
            if (_parentGroup != null)
                _parentGroup.RaiseGroupPropertyChanged(groupPropertyExpression);
        }

        public override Envelope GetExtent(bool includeResolved)
        {
            return Helpers.EsriUtils.Union(Errors.Select(e => e.GetExtent(includeResolved)));
        }

        private bool _disposed;

        protected override void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            if (disposing)
            {
                // Feature rows dispose their own errors; afterwards the base hide reaches an empty
                // list and, if the layer was visible, still makes the parent group recompute its
                // state.
                foreach (var feature in Features)
                    feature.Dispose();

                Features.Clear();
            }

            base.Dispose(disposing);
            _disposed = true;
        }
    }
}
