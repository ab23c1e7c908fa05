/*
 * Builds the attribute rows for editing many selected features at once, taking field values from
 * one feature of the layer. Rows come from the layer's editable fields, minus the project's
 * bookkeeping fields. The user ticks the rows to change, and AnyAttributeSelected and the
 * select-all command work on those ticks. ActionHint tells how many selected features the edit
 * will reach.
 */
using System.Collections.ObjectModel;
using System.Linq;
using DevExpress.Mvvm;
using ESRI.ArcGIS.Client;
using DevExpress.Xpf.Editors.Helpers;
using Welnevel.Ted.Editor.Assets;
using Welnevel.Ted.Editor.Managers.Projects;
using Welnevel.Ted.Editor.Widgets.Tools.Selection.ByAttributes;

namespace Welnevel.Ted.Editor.Widgets.AttributeEdit
{
    public class MassAttributeEditViewModel : ViewModelBase
    {
        private readonly ProjectConfiguration _projectConfiguration;
        private TedFeature _feature;
        private ObservableCollection<AttributeEditGridModel> _attributes;
        private DelegateCommand _selectAllAttributesCommand;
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

        /// <summary>
        /// Recomputed on every read from the rows' IsSelected flags.
        /// </summary>
        public bool AnyAttributeSelected
        {
            get
            {
                return Attributes.Any(x => x.IsSelected);
            }
        }

        /// <summary>
        /// Set once in Init, so it is a snapshot of the layer selection taken at construction.
        /// </summary>
        public int SelectedFeaturesCount { get; private set; }

        /// <summary>
        /// A count of exactly 1 gives M088. Any other count, including 0, is formatted into M013.
        /// </summary>
        public string ActionHint
        {
            get
            {
                if (SelectedFeaturesCount == 1)
                {
                    return Messages.M088;
                }

                return string.Format(Messages.M013, SelectedFeaturesCount);
            }
        }

        public MassAttributeEditViewModel(TedFeature feature, ProjectConfiguration projectConfiguration)
        {
            _projectConfiguration = projectConfiguration;
            // Must exist before Init, which fills it.
            Attributes = new ObservableCollection<AttributeEditGridModel>();
            Init(feature);
        }

        public DelegateCommand SelectAllAttributesCommand
        {
            // Created on first read and reused after that.
            get { return _selectAllAttributesCommand ?? (_selectAllAttributesCommand = new DelegateCommand(SelectAllAttributes)); }
        }

        private void Init(TedFeature feature)
        {
            Feature = feature;
            foreach (var field in feature.Layer.LayerInfo.Fields.Where(x => x.Editable))
            {
                if (IsFieldEditable(field))
                {
                    Attributes.Add(new AttributeEditGridModel(field, feature.Attributes[field.FieldName], false));
                }
            }

            // Deleted or locked features are left out. For example, 5 selected features with 1
            // deleted and 1 locked give 3.
            SelectedFeaturesCount = Feature.Layer.SelectedFeatures.Count(x => !x.IsDeleted && !x.IsLocked);
        }

        /// <summary>
        /// Works as a toggle: if any row is ticked, all rows are unticked; otherwise all rows are
        /// ticked. With 3 rows and 1 ticked, all 3 end up unticked.
        /// </summary>
        private void SelectAllAttributes()
        {
            var isAnyChecked = Attributes.Any(x => x.IsSelected);
            Attributes.ForEach(x => x.IsSelected = !isAnyChecked);
            
        }

        /// <summary>
        /// Uses the same nine configured bookkeeping names as the single-feature editor. A match
        /// hides the field from mass editing.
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
