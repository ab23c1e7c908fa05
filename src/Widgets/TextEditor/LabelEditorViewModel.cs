/*
 * Floating ribbon tool panel for picking a text feature on the map and editing its text,
 * justification, angle and size. Activation hooks map clicks and text snapping. A click selects
 * the snapped feature, loads its attribute values into the bound properties and draws an envelope
 * and point marker around it. Property setters write each change straight into the underlying
 * graphic's attributes and raise a per-field dirty flag, except while _isSettingUp is true during
 * loading and restoring. Save passes only the dirty fields, with their old values, to
 * ChangeAttributes. Reset, clicking another label and deactivating all write the originals back,
 * so unsaved changes are discarded.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using ESRI.ArcGIS.Client;
using ESRI.ArcGIS.Client.Geometry;
using ESRI.ArcGIS.Client.Symbols;
using Welnevel.Ted.Editor.Assets;
using Welnevel.Ted.Editor.Docking;
using Welnevel.Ted.Editor.Helpers;
using Welnevel.Ted.Editor.Managers.Projects;
using Welnevel.Ted.Editor.Mvvm;
using Welnevel.Ted.Editor.Ribbon;
using Welnevel.Ted.Editor.Settings;
using Welnevel.Ted.Editor.Widgets.MapWindow;
using Welnevel.Ted.Editor.Widgets.Snapping;

namespace Welnevel.Ted.Editor.Widgets.TextEditor
{
    public class LabelEditorViewModel : RibbonEditorToolPanelViewModel, IDataErrorInfo
    {
        #region Binding Properties

        private string _text;

        public string Text
        {
            get { return _text; }
            set
            {
                if (_text == value)
                    return;

                _text = value;
                RaisePropertyChanged(() => Text);

                if (!_isSettingUp)
                {
                    // Assumes SelectedFeature is set whenever _isSettingUp is false; the UI should
                    // only allow edits while a label is selected.
                    SelectedFeature.GetUnderlyingEsriGraphic().Attributes[_projectManager.CurrentProject.Configuration.TextPointTextFieldName] = value;
                    // The attribute is already changed on the graphic at this point, so only Save
                    // keeps it and only ResetTextAttributes undoes it.
                    _isTextDirty = true;
                }
            }
        }

        private TextJustification _justification;

        public TextJustification Justification
        {
            get { return _justification; }
            set
            {
                if (_justification == value)
                    return;

                _justification = value;
                RaisePropertyChanged(() => Justification);

                if (!_isSettingUp)
                {
                    // Stored as the enum's integer value, which is the form
                    // GetFeatureTextJustification parses back.
                    SelectedFeature.GetUnderlyingEsriGraphic().Attributes[_projectManager.CurrentProject.Configuration.TextPointJustificationFieldName] = (int)value;
                    _isJustificationDirty = true;
                }
            }
        }

        private int _angle;

        public int Angle
        {
            get { return _angle; }
            set
            {
                if (_angle == value)
                    return;

                _angle = value;
                RaisePropertyChanged(() => Angle);

                if (!_isSettingUp)
                {
                    // The property holds whole degrees, but the attribute receives a double.
                    SelectedFeature.GetUnderlyingEsriGraphic().Attributes[_projectManager.CurrentProject.Configuration.TextPointAngleFieldName] = Convert.ToDouble(value);
                    _isAngleDirty = true;
                }
            }
        }

        private double _size;

        public double Size
        {
            get { return _size; }
            set
            {
                // Differences under 0.01 count as equal. Setting 2.005 when the size is 2.0
                // returns here, so nothing is written and no dirty flag is set.
                if (Math.Abs(_size - value) < 0.01)
                    return;

                _size = value;
                RaisePropertyChanged(() => Size);

                if (!_isSettingUp)
                {
                    SelectedFeature.GetUnderlyingEsriGraphic().Attributes[_projectManager.CurrentProject.Configuration.TextPointSizeFieldName] = value;
                    _isSizeDirty = true;
                }
            }
        }

        /// <summary>
        /// Each Is...EditEnabled flag is true only when a feature is selected, a project is loaded
        /// and the feature carries the configured attribute. The SelectedFeature setter re-raises
        /// all four.
        /// </summary>
        public bool IsTextEditEnabled
        {
            get
            {
                if (SelectedFeature == null || _projectManager.CurrentProject == null)
                    return false;

                return SelectedFeature.GetUnderlyingEsriGraphic().Attributes.ContainsKey(_projectManager.CurrentProject.Configuration.TextPointTextFieldName);
            }
        }

        public bool IsAngleEditEnabled
        {
            get
            {
                if (SelectedFeature == null || _projectManager.CurrentProject == null)
                    return false;

                return SelectedFeature.Attributes.ContainsKey(_projectManager.CurrentProject.Configuration.TextPointAngleFieldName);
            }
        }

        public bool IsJustificationEditEnabled
        {
            get
            {
                if (SelectedFeature == null || _projectManager.CurrentProject == null)
                    return false;

                return SelectedFeature.Attributes.ContainsKey(_projectManager.CurrentProject.Configuration.TextPointJustificationFieldName);
            }
        }

        public bool IsSizeEditEnabled
        {
            get
            {
                if (SelectedFeature == null || _projectManager.CurrentProject == null)
                    return false;

                return SelectedFeature.Attributes.ContainsKey(_projectManager.CurrentProject.Configuration.TextPointSizeFieldName);
            }
        }

        public string SelectedFeatureTitle
        {
            get { return SelectedFeature == null ? string.Empty : SelectedFeature.ToString(); }
        }

        /// <summary>
        /// The hint shows exactly when no label is selected.
        /// </summary>
        public bool IsHintVisible
        {
            get { return SelectedFeature == null; }
        }

        public IList<ReferenceItem<TextJustification>> Justifications { get; private set; }
        #endregion //Binding Properties

        #region Fields
        private readonly IMapControl _mapControl;
        private readonly IProjectManager _projectManager;
        private readonly ISnapManager _snapManager;
        private readonly Func<IMessageBoxService> _messageBoxServiceFactory;

        /// <summary>
        /// Per-field dirty flags. The setters raise them outside setup, and SetEditableProperties,
        /// SaveTextAttributes and ResetTextAttributes clear them.
        /// </summary>
        private bool _isTextDirty;
        private bool _isJustificationDirty;
        private bool _isAngleDirty;
        private bool _isSizeDirty;

        /// <summary>
        /// While true, the setters update only backing fields and notifications, leaving the
        /// graphic and the dirty flags untouched.
        /// </summary>
        private bool _isSettingUp;

        /// <summary>
        /// Values as last loaded or saved. Reset writes these back, and Save sends them as the old
        /// values.
        /// </summary>
        private string _originalText;
        private TextJustification _originalJustification;
        private double _originalSize;
        private int _originalAngle;

        private TedTextFeature _selectedFeature;

        #endregion //Fields

        #region Properties

        /// <summary>
        /// Setting this reloads every bound value from the new feature before the dependent
        /// notifications are raised, and null loads the defaults. Pending edits are not touched
        /// here, so callers reset them first.
        /// </summary>
        private TedTextFeature SelectedFeature
        {
            get { return _selectedFeature; }
            set
            {
                _selectedFeature = value;
                
                SetEditableProperties(value);

                RaisePropertyChanged(() => IsTextEditEnabled);
                RaisePropertyChanged(() => IsAngleEditEnabled);
                RaisePropertyChanged(() => IsJustificationEditEnabled);
                RaisePropertyChanged(() => IsSizeEditEnabled);
                RaisePropertyChanged(() => SelectedFeatureTitle);
                RaisePropertyChanged(() => IsHintVisible);
            }
        }

        private bool HasPendingChanges
        {
            get { return _isTextDirty || _isAngleDirty || _isSizeDirty || _isJustificationDirty; }
        }

        #endregion //Properties

        #region ctor
        public LabelEditorViewModel(IMapControl mapControl, IProjectManager projectManager, ISnapManager snapManager, Func<IMessageBoxService> messageBoxServiceFactory)
            : base(Messages.TextEditorTool, ApplicationIcons.TextEditorToolIcon, RibbonPosition.LabelTools, 40, Messages.ActionDescription_TextEditor, PanelPosition.Float)
        {
            _mapControl = mapControl;
            _projectManager = projectManager;
            _snapManager = snapManager;
            _messageBoxServiceFactory = messageBoxServiceFactory;

            // Closing a project ends the tool through Deactivate.
            _projectManager.ProjectClosing += _projectManager_ProjectClosing;
            // Starts from the defaults: empty text, LeftTop, angle 0, size 1, and all flags clean.
            SetEditableProperties(null);

            Justifications = EnumHelper.GetItems<TextJustification>(true);
        }
        #endregion //ctor

        #region Commands

        private DelegateCommand _saveCommand;
        public DelegateCommand SaveCommand
        {
            // Save and Reset are created lazily and enabled only with a selected label and at
            // least one dirty field.
            get { return _saveCommand ?? (_saveCommand = new DelegateCommand(SaveTextAttributes, () => SelectedFeature != null && HasPendingChanges)); }
        }

        private DelegateCommand _resetCommand;
        public DelegateCommand ResetCommand
        {
            get { return _resetCommand ?? (_resetCommand = new DelegateCommand(ResetTextAttributes, () => SelectedFeature != null && HasPendingChanges)); }
        }

        #endregion

        #region Overrides

        protected override void ActivateCore()
        {
            // Snapping is limited to text features on editable layers, so SelectedSnapPair refers
            // to a feature the click handler can cast to TedTextFeature.
            _mapControl.Map.MouseClick += Map_MouseClick;
            _mapControl.Map.Cursor = CustomCursors.Selection;
            _snapManager.EnableSnapping(SnapMode.Texts, SnapLayersMode.EditablesOnly, false);
            _snapManager.SnapFeatureChanged += _snapManager_SnapFeatureChanged;
        }

        protected override void DeactivateCore()
        {
            // Pending edits are undone before the selection is cleared, because
            // ResetTextAttributes dereferences SelectedFeature.
            if (SelectedFeature != null)
            {
                ResetTextAttributes();
                ClearLabelMarkers();
                SelectedFeature = null;
            }

            // Undoes each hook made in ActivateCore.
            _snapManager.SnapFeatureChanged -= _snapManager_SnapFeatureChanged;
            _snapManager.DisableSnapping();
            _mapControl.Map.MouseClick -= Map_MouseClick;
            _mapControl.Map.Cursor = Cursors.Arrow;
        }

        public override bool CanBeActivated()
        {
            return _projectManager.IsProjectOpened;
        }

        #endregion //Overrides

        #region Event Handlers

        private void Map_MouseClick(object sender, Map.MouseEventArgs e)
        {
            // A locked feature only triggers a warning, and the current selection stays as it is.
            if (_snapManager.SelectedSnapPair != null && _snapManager.SelectedSnapPair.Feature.IsLocked)
            {
                _messageBoxServiceFactory.Invoke().ShowWarning(Messages.LockedFeatureEditWarning);
                return;
            }

            // A feature outside the project's edit area is refused. Only a Yes answer asks for the
            // edit area to be shown, and any answer leaves the selection unchanged.
            if (_snapManager.SelectedSnapPair != null && _projectManager.CurrentProject.EditArea != null && !EsriUtils.IsVertexInside(_projectManager.CurrentProject.EditArea, (MapPoint)_snapManager.SelectedSnapPair.Feature.Geometry))
            {
                if (_messageBoxServiceFactory.Invoke().Show(Messages.M102, Messages.AttentionExclamation, MessageBoxButton.YesNoCancel, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
                    Messenger.Default.Send(new MessengerMessages.ShowEditAreaMessage());

                return;
            }

            // Unsaved edits on the previous label are reverted, not saved, when the user clicks
            // again.
            if (SelectedFeature != null)
            {
                ResetTextAttributes();
                ClearLabelMarkers();
            }

            // A click with nothing snapped clears the selection.
            SelectedFeature = _snapManager.SelectedSnapPair != null ? (TedTextFeature) _snapManager.SelectedSnapPair.Feature : null;

            if (SelectedFeature != null)
            {
                CreateLabelMarkers(SelectedFeature.BoundingRectangle, (MapPoint)SelectedFeature.Geometry);
            }
        }

        private void _snapManager_SnapFeatureChanged(object sender, SnapFeatureChangedEventArgs e)
        {
            // The cursor shows, while hovering, whether the snapped feature is locked.
            SetCursor(e.Feature);
        }

        private void _projectManager_ProjectClosing(object sender, EventArgs e)
        {
            Deactivate();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Each value is stored both as the bound property and as the original while _isSettingUp
        /// is true, so loading never writes to the graphic. The dirty flags are cleared afterwards.
        /// </summary>
        private void SetEditableProperties(TedFeature textFeature)
        {
            _isSettingUp = true;

            Text = _originalText = GetFeatureText(textFeature);
            Justification = _originalJustification = GetFeatureTextJustification(textFeature);
            Angle = _originalAngle = GetFeatureTextAngle(textFeature);
            Size = _originalSize = GetFeatureTextHeight(textFeature);
            _isTextDirty = _isJustificationDirty = _isAngleDirty = _isSizeDirty = false;

            _isSettingUp = false;
        }

        private void SaveTextAttributes()
        {
            // Only dirty fields go into the two dictionaries, keyed by the configured field names,
            // with new values in one and prior values in the other.
            var editedAttributes = new Dictionary<string, object>();
            var originalAttributes = new Dictionary<string, object>();

            if (_isTextDirty)
            {
                editedAttributes.Add(_projectManager.CurrentProject.Configuration.TextPointTextFieldName, Text);
                originalAttributes.Add(_projectManager.CurrentProject.Configuration.TextPointTextFieldName, _originalText);
                // The saved value becomes the new baseline, so a later Reset returns to it rather
                // than to the loaded value.
                _originalText = Text;
            }

            if (_isJustificationDirty)
            {
                editedAttributes.Add(_projectManager.CurrentProject.Configuration.TextPointJustificationFieldName, (int)Justification);
                originalAttributes.Add(_projectManager.CurrentProject.Configuration.TextPointJustificationFieldName, (int)_originalJustification);
                _originalJustification = Justification;
            }

            if (_isAngleDirty)
            {
                editedAttributes.Add(_projectManager.CurrentProject.Configuration.TextPointAngleFieldName, Angle);
                originalAttributes.Add(_projectManager.CurrentProject.Configuration.TextPointAngleFieldName, _originalAngle);
                _originalAngle = Angle;
            }

            if (_isSizeDirty)
            {
                editedAttributes.Add(_projectManager.CurrentProject.Configuration.TextPointSizeFieldName, Size);
                originalAttributes.Add(_projectManager.CurrentProject.Configuration.TextPointSizeFieldName, _originalSize);
                _originalSize = Size;
            }

            // ChangeAttributes runs only when something changed, but the flags are cleared in
            // every case.
            if (editedAttributes.Any())
                ChangeAttributes(SelectedFeature, editedAttributes, originalAttributes);

            _isTextDirty = _isJustificationDirty = _isAngleDirty = _isSizeDirty = false;
        }

        /// <summary>
        /// Writes originals back to the graphic only for fields that were changed; _isSettingUp keeps
        /// the setters from re-marking them dirty.
        /// </summary>
        private void ResetTextAttributes()
        {
            _isSettingUp = true;

            var editedGraphic = SelectedFeature.GetUnderlyingEsriGraphic();

            if (_isTextDirty)
            {
                Text = _originalText;
                editedGraphic.Attributes[_projectManager.CurrentProject.Configuration.TextPointTextFieldName] = _originalText;
            }

            if (_isAngleDirty)
            {
                Angle = _originalAngle;
                // Restored as a double, the same type the Angle setter writes.
                editedGraphic.Attributes[_projectManager.CurrentProject.Configuration.TextPointAngleFieldName] = Convert.ToDouble(_originalAngle);
            }

            if (_isSizeDirty)
            {
                Size = _originalSize;
                editedGraphic.Attributes[_projectManager.CurrentProject.Configuration.TextPointSizeFieldName] = _originalSize;
            }

            if (_isJustificationDirty)
            {
                Justification = _originalJustification;
                editedGraphic.Attributes[_projectManager.CurrentProject.Configuration.TextPointJustificationFieldName] = (int)_originalJustification;
            }

            _isSettingUp = false;
            _isTextDirty = _isAngleDirty = _isSizeDirty = _isJustificationDirty = false;
        }

        /// <summary>
        /// Returns an empty string when no project is open, no feature is given, or the attribute
        /// is missing or null.
        /// </summary>
        private string GetFeatureText(TedFeature textFeature)
        {
            if (!_projectManager.IsProjectOpened || textFeature == null)
                return string.Empty;

            var textAttributeName = _projectManager.CurrentProject.Configuration.TextPointTextFieldName;
            var value = textFeature.Attributes.ContainsKey(textAttributeName) ? textFeature.Attributes[textAttributeName] : null;
            return value == null ? string.Empty : value.ToString();
        }

        private int GetFeatureTextAngle(TedFeature feature)
        {
            if (!_projectManager.IsProjectOpened || feature == null)
                return 0;

            var angleAttributeName = _projectManager.CurrentProject.Configuration.TextPointAngleFieldName;
            var value = feature.Attributes.ContainsKey(angleAttributeName) ? feature.Attributes[angleAttributeName] : null;

            double angle;
            // An unparsable value leaves angle at 0, since TryParse sets its out argument to 0 on
            // failure.
            double.TryParse(value == null ? "0" : value.ToString(), out angle);

            // Normalizes into [0, 360) before rounding. For example, -30 becomes 330, and 725.4
            // becomes 365.4, then 5.4, which rounds to 5. A value of 359.6 rounds to 360.
            while (angle < 0)
                angle += 360;

            while (angle >= 360)
                angle -= 360;

            return (int) Math.Round(angle);
        }

        private TextJustification GetFeatureTextJustification(TedFeature feature)
        {
            // No project or feature gives LeftTop. A missing or unparsable attribute, or one
            // outside 0..14, gives LeftBottom. For example, "3" is cast directly, while "20" falls
            // back.
            if (!_projectManager.IsProjectOpened || feature == null)
                return TextJustification.LeftTop;

            var justificationAttributeName = _projectManager.CurrentProject.Configuration.TextPointJustificationFieldName;
            var value = feature.Attributes.ContainsKey(justificationAttributeName) ? feature.Attributes[justificationAttributeName] : null;

            int result;
            if (!int.TryParse(value == null ? null : value.ToString(), out result) || result < 0 || result > 14)
                return TextJustification.LeftBottom;

            return (TextJustification)result;
        }

        private double GetFeatureTextHeight(TedFeature feature)
        {
            // Returns 1 when no project is open, no feature is given, or the attribute is missing
            // or unparsable.
            if (!_projectManager.IsProjectOpened || feature == null)
                return 1;

            var sizeAttributeName = _projectManager.CurrentProject.Configuration.TextPointSizeFieldName;
            var value = feature.Attributes.ContainsKey(sizeAttributeName) ? feature.Attributes[sizeAttributeName] : null;

            double result;
            if (!double.TryParse(value == null ? "1" : value.ToString(), out result))
                return 1;

            return result;
        }
        #endregion //Methods

        #region Validation

        /// <summary>
        /// With no selection nothing is reported. An empty string means the value is valid.
        /// </summary>
        private string ValidateProperty(string propertyName)
        {
            if (SelectedFeature == null)
                return string.Empty;

            if (propertyName == BindableBase.GetPropertyName(() => Text))
            {
                if (string.IsNullOrWhiteSpace(Text))
                    return Messages.RequiredValue;
            }
            else if (propertyName == BindableBase.GetPropertyName(() => Angle))
            {
                // The accepted range is 0 to 360 inclusive. Loaded angles are already normalized,
                // so errors here come from user input.
                if (Angle < 0 || Angle > 360)
                    return Messages.M049;
            }
            else if (propertyName == BindableBase.GetPropertyName(() => Size))
            {
                // The accepted range is 0.1 to 100, and the same bounds are formatted into the
                // message.
                if (Size < 0.1 || Size > 100)
                    return String.Format(Messages.M048, 0.1, 100);
            }

            return string.Empty;
        }

        /// <summary>
        /// Data binding asks this indexer per property name, while the object-level Error is always
        /// empty.
        /// </summary>
        string IDataErrorInfo.this[string propertyName]
        {
            get { return ValidateProperty(propertyName); }
        }

        string IDataErrorInfo.Error
        {
            get { return string.Empty; }
        }
        #endregion //Validation

        #region LabelMarkers

        /// <summary>
        /// The markers currently on the drawing layer for the selected label, or null when none are
        /// drawn.
        /// </summary>
        private Graphic _selectedLabelDefinitionPointMarker;
        private Graphic _selectedLabelEnvelopeMarker;

        private void CreateLabelMarkers(Polygon labelEnvelope, MapPoint labelDefinitionPoint)
        {
            // Clearing first keeps at most one marker pair on the drawing layer.
            ClearLabelMarkers();

            // The point marker uses a copy of the definition point, drawn as a cross turned 45
            // degrees in the snap vertex colour.
            _selectedLabelDefinitionPointMarker = new Graphic
            {
                Geometry = new MapPoint(labelDefinitionPoint.X, labelDefinitionPoint.Y),
                Symbol = new SimpleMarkerSymbol
                {
                    Color = new System.Windows.Media.SolidColorBrush(UserPreferences.UserSymbolSettings.SnapVertexColor),
                    Style = SimpleMarkerSymbol.SimpleMarkerStyle.Cross,
                    Angle = 45
                }
            };

            // The envelope is outlined in the snap colour with a 2-wide border, and no fill brush
            // is set.
            _selectedLabelEnvelopeMarker = new Graphic
            {
                Geometry = labelEnvelope,
                Symbol = new SimpleFillSymbol
                {
                    BorderBrush = new System.Windows.Media.SolidColorBrush(UserPreferences.UserSymbolSettings.SnapColor),
                    BorderThickness = 2
                }
            };

            // The envelope is added before the point, so the point comes later in the graphics
            // collection.
            _mapControl.DrawingLayer.Graphics.Add(_selectedLabelEnvelopeMarker);
            _mapControl.DrawingLayer.Graphics.Add(_selectedLabelDefinitionPointMarker);
        }

        private void ClearLabelMarkers()
        {
            // Each marker is removed only if present, so this can run when nothing is drawn.
            if (_selectedLabelEnvelopeMarker != null)
            {
                _mapControl.DrawingLayer.Graphics.Remove(_selectedLabelEnvelopeMarker);
                _selectedLabelEnvelopeMarker = null;
            }

            if (_selectedLabelDefinitionPointMarker != null)
            {
                _mapControl.DrawingLayer.Graphics.Remove(_selectedLabelDefinitionPointMarker);
                _selectedLabelDefinitionPointMarker = null;
            }
        }
        #endregion

        #region Cursors

        private void SetCursor(TedFeature feature)
        {
            // Locked features get the ban cursor, and everything else, including no feature, gets
            // the plain selection cursor.
            _mapControl.Map.Cursor = feature != null && feature.IsLocked ? CustomCursors.SelectionBan : CustomCursors.Selection;
        }
        #endregion //Cursors
    }
}
