/*
 * Models one feature row in the validation error tree. The row holds the ValidationErrorModel
 * entries reported for a single feature, which is either a loaded map feature or known only by its
 * GUID. The error list is watched so that each added error's detail raises AllErrorsResolved and
 * AllErrorsWarnings again whenever any of its properties change. Visibility and the two bulk flags
 * are passed from this row to every error it holds. The map extent comes from the feature geometry
 * when there is one, and otherwise from the errors.
 */
using System;
using System.Collections.ObjectModel;
using ESRI.ArcGIS.Client.Geometry;
using System.Linq;
using DevExpress.Xpf.Editors.Helpers;

namespace Welnevel.Ted.Editor.Widgets.Validations
{
    public class ValidationErrorFeatureModel : ValidationErrorItemModel
    {
        private bool? _isVisible;
        /// <summary>
        /// Null for features known only by GUID; the setter raises HasErroredFeature together with
        /// ErroredFeature, because one is derived from the other.
        /// </summary>
        private Ted.Editor.Managers.Projects.TedFeature _erroredFeature;
        public int? ObjectId { get; private set; }
        public ObservableCollection<ValidationErrorModel> Errors { get; private set; }
        public Ted.Editor.Managers.Projects.TedFeature ErroredFeature
        {
            get { return _erroredFeature; }
            private set
            {
                _erroredFeature = value;
                RaisePropertyChanged(() => ErroredFeature);
                RaisePropertyChanged(() => HasErroredFeature);
            }
        }
        public bool HasErroredFeature
        {
            get { return ErroredFeature != null; }
        }
        public bool IsFeatureLocked { get; private set; }
        public Ted.Editor.Managers.Projects.TocLayerViewModel TocLayer { get; private set; }

        public override bool? IsVisible
        {
            get { return _isVisible; }
            set
            {
                if (_isVisible == value)
                    return;

                _isVisible = value;
                RaisePropertyChanged(() => IsVisible);

                // Pushes the same value, null included, to every error in the list.
                Errors.ForEach(e => e.IsVisible = value);
            }
        }

        public bool AllErrorsResolved
        {
            // Reads the flag live from each error detail; with no errors All returns true, so an
            // empty row counts as resolved.
            get { return Errors.All(e => e.ErrorDetail.IsResolved); }
            set
            {
                // Writes the flag into every detail; each write can also fire
                // ErrorDetail_PropertyChanged, which raises this property again.
                foreach (ValidationErrorModel e in Errors)
                    e.ErrorDetail.IsResolved = value;

                RaisePropertyChanged(() => AllErrorsResolved);
            }
        }

        public bool AllErrorsWarnings
        {
            get { return Errors.All(e => e.ErrorDetail.IsWarning); }
            set
            {
                foreach (ValidationErrorModel e in Errors)
                    e.ErrorDetail.IsWarning = value;

                RaisePropertyChanged(() => AllErrorsWarnings);
            }
        }

        /// <summary>
        /// Builds a row for a feature found on the map; the caption is the object id with the
        /// current culture's group separators, e.g. 12345 becomes "12,345" under en-US.
        /// </summary>
        public ValidationErrorFeatureModel(Ted.Editor.Managers.Projects.TedFeature feature, 
            Ted.Editor.Managers.Projects.TocLayerViewModel tocLayer, ValidationErrorLayerModel parentLayer)
            : this(feature, string.Format("{0:n0}", feature.ObjectId), parentLayer)
        {
            ObjectId = (int)feature.ObjectId;
            TocLayer = tocLayer;
            IsFeatureLocked = feature.IsLocked;
        }

        /// <summary>
        /// Row for a result whose feature was not found: ErroredFeature and ObjectId stay null and
        /// the caption is the GUID text.
        /// </summary>
        public ValidationErrorFeatureModel(Guid featureGuid, ValidationErrorLayerModel parentLayer)
            : this(null, featureGuid.ToString(), parentLayer)
        {
            IsFeatureLocked = false;
        }

        private ValidationErrorFeatureModel(Ted.Editor.Managers.Projects.TedFeature erroredFeature, string caption, ValidationErrorLayerModel parentLayer)
            : base(caption, parentLayer)
        {
            ErroredFeature = erroredFeature;
            Errors = new ObservableCollection<ValidationErrorModel>();
            Errors.CollectionChanged += Errors_CollectionChanged;
        }

        void Errors_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // NewItems and OldItems are null for a Reset, such as the one raised by Clear, so the
            // empty arrays keep both loops valid; a Reset therefore detaches nothing.
            foreach (ValidationErrorModel newItem in e.NewItems ?? new ValidationErrorModel[] {})
                newItem.ErrorDetail.PropertyChanged += ErrorDetail_PropertyChanged;

            foreach (ValidationErrorModel oldItem in e.OldItems ?? new ValidationErrorModel[] {})
                oldItem.ErrorDetail.PropertyChanged -= ErrorDetail_PropertyChanged;
        }

        private void ErrorDetail_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(() => AllErrorsResolved);
            RaisePropertyChanged(() => AllErrorsWarnings);
        }

        public override Envelope GetExtent(bool includeResolved)
        {
            // A found feature's geometry extent is used as is and includeResolved is ignored; only
            // GUID-only rows union their errors' extents.
            if (HasErroredFeature)
                return ErroredFeature.Geometry.Extent;

            return Helpers.EsriUtils.Union(Errors.Select(e => e.GetExtent(includeResolved)));
        }

        private bool _disposed;

        protected override void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            if (disposing)
            {
                // The handler is removed first, and each detail is unhooked by hand, because the
                // Reset raised by Clear below carries no old items to detach.
                Errors.CollectionChanged -= Errors_CollectionChanged;
                foreach (ValidationErrorModel e in Errors)
                {
                    e.ErrorDetail.PropertyChanged -= ErrorDetail_PropertyChanged;
                    e.Dispose();
                }
                Errors.Clear();
            }

            // The base sets IsVisible to false, which by now reaches an empty error list.
            base.Dispose(disposing);
            _disposed = true;
        }
    }
}
