/*
 * Wraps an ESRI Graphic together with its feature layer and project. Attributes are mirrored into
 * an observable dictionary, and the locked and deleted state is derived from field names in the
 * project configuration. The graphic's geometry, selection and attribute changes are re-raised as
 * this object's own events. The constructor subscribes to the graphic, and Dispose unsubscribes
 * and clears the mirror. Two wrappers count as equal when they share the same graphic and layer.
 */
using System;
using System.ComponentModel;
using System.Windows.Media;
using ESRI.ArcGIS.Client;
using ESRI.ArcGIS.Client.Geometry;
using Geometry = ESRI.ArcGIS.Client.Geometry.Geometry;
using ESRI.ArcGIS.Client.Graphics;
using ESRI.ArcGIS.Client.Symbols;
using System.Collections.Generic;
using Welnevel.Ted.Editor.Helpers;

namespace Welnevel.Ted.Editor.Managers.Projects
{
    public class TedFeature : IEquatable<TedFeature>, IDisposable
    {
        private const string GeometryPropertyName = "Geometry";
        private const string SelectedPropertyName = "Selected";

        #region Private members
        private readonly Graphic _feature;
        private readonly Project _project;
        private object _objectId = null;
        /// <summary>
        /// Mirror of the graphic's attributes. It is kept in step by _feature_AttributeValueChanged
        /// and is what ObjectId and the lock and deleted checks read.
        /// </summary>
        private readonly ObservableDictionary<string, object> _attributes;

        private bool _disposed;
        #endregion

        #region Public properties

        public TedFeatureLayer Layer { get; private set; }

        public Geometry Geometry
        {
            get { return _feature.Geometry; }
        }

        public IReadOnlyDictionary<string, object> Attributes
        {
            get { return _attributes; }
        }

        /// <summary>
        /// Read lazily from the layer's object-id field and cached once non-null. A later change to
        /// that attribute is not reflected, while a missing or null value is looked up again on
        /// each read.
        /// </summary>
        public object ObjectId
        {
            get
            {
                if (_objectId == null && Attributes.ContainsKey(Layer.LayerInfo.ObjectIdField))
                {
                    _objectId = Attributes[Layer.LayerInfo.ObjectIdField];
                }

                return _objectId;
            }
        }

        /// <summary>
        /// Copied from the layer once in the constructor; it does not follow later changes on the
        /// layer.
        /// </summary>
        public object FeatureTypeCode { get; private set; }

        public Symbol Symbol
        {
            get { return _feature.Symbol; }
        }

        public bool IsSelected
        {
            get { return _feature.Selected; }
        }

        public bool IsLocked { get; private set; }

        public bool IsDeleted { get; private set; }

        /// <summary>
        /// Shared sentinel built by the private constructor, with no graphic, layer or project.
        /// Equality and hashing treat the null graphic and layer as values, so it equals only
        /// itself among wrappers that have a graphic.
        /// </summary>
        public static TedFeature None = new TedFeature();

        #endregion

        #region Events

        public event EventHandler GeometryChanged;

        public event EventHandler DeletedStateChanged;

        public event EventHandler SelectedStateChanged;

        public event EventHandler<DictionaryChangedEventArgs> AttributeValueChanged;

        #endregion

        #region Constructors

        /// <summary>
        /// The mirror and Layer must be set before IsLocked and IsDeleted are computed, because
        /// both checks read Attributes and the project configuration.
        /// </summary>
        public TedFeature(Graphic feature, TedFeatureLayer tedFeatureLayer, Project project)
        {
            if (feature == null)
            {
                throw new ArgumentNullException("feature");
            }

            if (tedFeatureLayer == null)
            {
                throw new ArgumentNullException("tedFeatureLayer");
            }

            _project = project;
            _feature = feature;
            _feature.AttributeValueChanged += _feature_AttributeValueChanged;
            _feature.PropertyChanged += _feature_PropertyChanged;
            _attributes = new ObservableDictionary<string, object>(_feature.Attributes);

            Layer = tedFeatureLayer;
            FeatureTypeCode = tedFeatureLayer.FeatureTypeCode;
            IsLocked = IsFeatureLocked();
            IsDeleted = IsFeatureDeleted();
        }

        /// <summary>
        /// Hide parameterless constructor
        /// Used for TedFeature.None
        /// </summary>
        private TedFeature()
        {

        }

        #endregion

        internal Graphic GetUnderlyingEsriGraphic()
        {
            return _feature;
        }

        #region Private methods

        /// <summary>
        /// Forwards only Geometry and Selected changes; other graphic property names are ignored
        /// here.
        /// </summary>
        private void _feature_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == GeometryPropertyName && GeometryChanged != null)
            {
                GeometryChanged(this, System.EventArgs.Empty);
            }
            else if (e.PropertyName == SelectedPropertyName)
            {
                if (SelectedStateChanged != null)
                {
                    SelectedStateChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// The mirror is updated first so the lock and deleted checks read the new value.
        /// DeletedStateChanged fires on every change of the deletor field, even when IsDeleted
        /// keeps its value. The original event arguments are then passed on to
        /// AttributeValueChanged subscribers.
        /// </summary>
        private void _feature_AttributeValueChanged(object sender, DictionaryChangedEventArgs e)
        {
            _attributes[e.Key] = e.NewValue;

            if (e.Key == _project.Configuration.LockFieldName)
            {
                IsLocked = IsFeatureLocked();
            }
            else if (e.Key == _project.Configuration.DeletorFieldName)
            {
                IsDeleted = IsFeatureDeleted();
                if (DeletedStateChanged != null)
                {
                    DeletedStateChanged(this, EventArgs.Empty);
                }
            }

            if (AttributeValueChanged != null)
            {
                AttributeValueChanged.Invoke(this, e);
            }
        }

        /// <summary>
        /// Locked means the lock field holds an int that differs from the project's Id. Example: a
        /// lock value of 5 with project Id 7 gives true, and 7 gives false. A missing field, a null
        /// value, or a value that is not a boxed int gives false.
        /// </summary>
        private bool IsFeatureLocked()
        {
            var lockFieldName = _project.Configuration.LockFieldName;
            var lockCodeValue = Attributes.ContainsKey(lockFieldName) ? Attributes[lockFieldName] : null;

            if (lockCodeValue == null)
            {
                return false;
            }

            var lockCodeInt = lockCodeValue as int?;

            if (lockCodeInt != null)
            {
                return lockCodeInt != _project.Id;
            }

            return false;
        }

        /// <summary>
        /// Any non-null value in the deletor field marks the feature as deleted; a missing field or
        /// a null value means not deleted.
        /// </summary>
        private bool IsFeatureDeleted()
        {
            if (!Attributes.ContainsKey(_project.Configuration.DeletorFieldName))
            {
                return false;
            }

            var deleteFieldValue = Attributes[_project.Configuration.DeletorFieldName];
            return deleteFieldValue != null;
        }

        #endregion

        #region Equality members

        /// <summary>
        /// Compares the wrapped graphic and the layer with their own Equals, so two wrappers
        /// created around the same graphic and layer are equal.
        /// </summary>
        public bool Equals(TedFeature other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return Equals(_feature, other._feature) && Equals(Layer, other.Layer);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // This overload requires the exact same runtime type, so through object.Equals a
            // TedFeature never equals a TedTextFeature.
            if (obj.GetType() != this.GetType())
            {
                return false;
            }

            return Equals((TedFeature)obj);
        }

        /// <summary>
        /// Combines the same two members that Equals compares; unchecked lets the multiply by 397
        /// wrap around instead of throwing on overflow.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                return ((_feature != null ? _feature.GetHashCode() : 0) * 397) ^ (Layer != null ? Layer.GetHashCode() : 0);
            }
        }

        #endregion

        #region ToString

        /// <summary>
        /// With no feature type code the result has the form "Roads; OBJECTID=12". With one it has
        /// the form "Roads; &lt;type code label&gt;=3; OBJECTID=12". A null ObjectId is printed as
        /// "-".
        /// </summary>
        public override string ToString()
        {
            if (FeatureTypeCode == null)
            {
                return string.Format("{0}; OBJECTID={1}",
                    Layer.DisplayName,
                    ObjectId == null ? "-" : ObjectId);
            }
            else
            {
                return string.Format("{0}; {1}={2}; OBJECTID={3}", 
                    Layer.DisplayName,
                    Assets.Messages.FeatureTypeCode,
                    FeatureTypeCode,
                    ObjectId == null ? "-" : ObjectId);
            }
        }

        #endregion

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Detaches from the graphic's events and empties the mirror, leaving the graphic itself
        /// untouched. The flag is set even when disposing is false, so cleanup runs at most once.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                _feature.AttributeValueChanged -= _feature_AttributeValueChanged;
                _feature.PropertyChanged -= _feature_PropertyChanged;
                _attributes.Clear();
            }

            _disposed = true;
        }

        #endregion
    }

}
