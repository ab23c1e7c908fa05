/*
 * Builds the editable attribute rows for one feature. The constructor creates an empty Attributes
 * collection and then fills it from the fields of the feature's layer. Only fields the layer marks
 * editable are kept. Among those, any field whose name matches one of the project's bookkeeping
 * names is dropped: created, edited and deleted, their user fields, feature type code, lock and
 * GUID. Each remaining field becomes one AttributeEditGridModel holding the feature's current
 * value.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using DevExpress.Mvvm;
using ESRI.ArcGIS.Client;
using Welnevel.Ted.Editor.Managers.Projects;
using Welnevel.Ted.Editor.Widgets.Tools.Selection.ByAttributes;

namespace Welnevel.Ted.Editor.Widgets.AttributeEdit
{
    public class AttributeEditorViewModel : ViewModelBase
    {
        private TedFeature _feature;
        private ObservableCollection<AttributeEditGridModel> _attributes;

        /// <summary>
        /// Supplies the bookkeeping field names that IsFieldEditable compares against.
        /// </summary>
        private readonly ProjectConfiguration _projectConfiguration;
 

        public TedFeature Feature
        {
            get { return _feature; }
            set
            {
                _feature = value;
                RaisePropertyChanged(() => Feature);
            }
        }

        public ObservableCollection<AttributeEditGridModel> Attributes
        {
            get
            {
                return _attributes;
            }
            set
            {
                _attributes = value;
                RaisePropertyChanged(() => Attributes);
            }
        }
        

        public AttributeEditorViewModel(TedFeature feature, ProjectConfiguration projectConfiguration)
        {
            // Only the feature is checked here; projectConfiguration is stored as given.
            if (feature == null)
            {
                throw new ArgumentNullException();
            }

            _projectConfiguration = projectConfiguration;
            // Must exist before CreateAttributesModel runs, because that method adds to it.
            Attributes = new ObservableCollection<AttributeEditGridModel>();

            CreateAttributesModel(feature);

        }

        private void CreateAttributesModel(TedFeature feature)
        {
            Feature = feature;
            foreach (var field in feature.Layer.LayerInfo.Fields.Where(x => x.Editable))
            {
                if (IsFieldEditable(field))
                {
                    // The value is looked up by field name in the feature's attributes, and rows
                    // follow the layer's field order.
                    Attributes.Add(new AttributeEditGridModel(field, feature.Attributes[field.FieldName],false));
                }
            }
        }

        /// <summary>
        /// A match on any one of the nine configured names hides the field; all other fields stay.
        /// </summary>
        private bool IsFieldEditable(Field field)
        {
            if (field.FieldName == _projectConfiguration.CreatedFieldName)
            {
                return false;
            }
            if (field.FieldName == _projectConfiguration.CreatorFieldName)
            {
                return false;
            }
            if (field.FieldName == _projectConfiguration.EditedFieldName)
            {
                return false;
            }
            if (field.FieldName == _projectConfiguration.EditorFieldName)
            {
                return false;
            }
            if (field.FieldName == _projectConfiguration.DeletedFieldName)
            {
                return false;
            }
            if (field.FieldName == _projectConfiguration.DeletorFieldName)
            {
                return false;
            }
            if (field.FieldName == _projectConfiguration.FeatureTypeCodeFieldName)
            {
                return false;
            }
            if (field.FieldName == _projectConfiguration.LockFieldName)
            {
                return false;
            }
            if (field.FieldName == _projectConfiguration.GuidFieldName)
            {
                return false;
            }
            return true;
        }
    }
}
