/*
 * Places a new label (text point) feature on the target textual layer. On each map click it
 * resolves the clicked location, rejects points outside the project's edit area and shows a
 * temporary cross marker. It then opens a modal dialog seeded with the label texts already on the
 * target layer. If the dialog is confirmed, the model passed to it is turned into attribute values
 * and handed with the point to the base class's CompleteCreate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using DevExpress.Mvvm;
using ESRI.ArcGIS.Client;
using ESRI.ArcGIS.Client.Geometry;
using ESRI.ArcGIS.Client.Symbols;
using Welnevel.Ted.Editor.Assets;
using Welnevel.Ted.Editor.Helpers;
using Welnevel.Ted.Editor.Managers.Projects;
using Welnevel.Ted.Editor.MessengerMessages;
using Welnevel.Ted.Editor.Ribbon;
using static Welnevel.Ted.Editor.Settings.UserPreferences;
using Welnevel.Ted.Editor.Widgets.MapWindow;
using Welnevel.Ted.Editor.Widgets.Snapping;
using Welnevel.Ted.Editor.Widgets.Tools.Editors;
using Welnevel.Ted.Editor.Widgets.Tools.Editors.Base;
using Welnevel.Ted.Editor.Widgets.Tools.Labels.Dialogs;

namespace Welnevel.Ted.Editor.Widgets.Tools.Labels
{
    public class NewLabelTool : EditorToolWithTargetLayer
    {
        private readonly Func<IMessageBoxService> _messageBoxServiceFactory;

        public NewLabelTool(IProjectManager projectManager, ISnapManager snapManager, IMapControl mapControl, Func<IMessageBoxService> messageBoxServiceFactory)
            : base(projectManager, snapManager, mapControl, EditorTargetLayerType.Textual, Messages.NewLabelTool, RibbonPosition.LabelTools, 0, ApplicationIcons.NewLabelToolIcon)
        {
            _messageBoxServiceFactory = messageBoxServiceFactory;
        }

        protected override void ActivateCore()
        {
            MapControl.Map.Cursor = CustomCursors.Cross;
            MapControl.Map.MouseClick += Map_MouseClick;
            // Vertex snapping on snappable layers stays on for as long as the tool is active;
            // DeactivateCore turns it off again.
            SnapManager.EnableSnapping(SnapMode.Vertices, SnapLayersMode.SnappablesOnly, false);
        }

        protected override void DeactivateCore()
        {
            MapControl.Map.Cursor = Cursors.Arrow;
            MapControl.Map.MouseClick -= Map_MouseClick;
            SnapManager.DisableSnapping();
        }

        /// <summary>
        /// Event handlers must be async void. After the awaited destination is resolved, the dialog
        /// is shown modally, so the marker stays on the drawing layer exactly while the user edits.
        /// </summary>
        private async void Map_MouseClick(object sender, Map.MouseEventArgs e)
        {
            MapPoint definitionPoint = await GetDestination(e, null, true);
            if (!CanPlaceNewLabel(definitionPoint))
                return;

            Graphic tempMarker = CreateDefinitionPointMarker(definitionPoint);

            MapControl.DrawingLayer.Graphics.Add(tempMarker);
            NewLabelModel newLabel = new NewLabelModel(GetUniqueLabelValues());

            Window newLabelDialog = new NewLabelDialog(newLabel);
            newLabelDialog.ShowDialog();

            // The marker is removed whatever the dialog result, so a cancelled dialog leaves
            // nothing on the map.
            MapControl.DrawingLayer.Graphics.Remove(tempMarker);

            // DialogResult is a nullable bool; closing without confirming leaves it false or null,
            // and only true creates the label.
            if (newLabelDialog.DialogResult == true)
                CreateNewLabel(definitionPoint, newLabel);
        }

        /// <summary>
        /// Builds the attribute dictionary keyed by field names from the project configuration; the
        /// feature type code is added only when the target layer defines one.
        /// </summary>
        private void CreateNewLabel(MapPoint definitionPoint, NewLabelModel newLabel)
        {
            var initialValues = new Dictionary<string, object>();

            if (CurrentProject.TargetTocLayer.FeatureTypeCode.HasValue)
                initialValues.Add(CurrentProject.Configuration.FeatureTypeCodeFieldName, CurrentProject.TargetTocLayer.FeatureTypeCode.Value);

            initialValues.Add(CurrentProject.Configuration.TextPointTextFieldName, newLabel.Text);
            initialValues.Add(CurrentProject.Configuration.TextPointAngleFieldName, newLabel.Angle);
            initialValues.Add(CurrentProject.Configuration.TextPointSizeFieldName, newLabel.Size);
            // The justification enum is stored as its integer value, so a member whose value is 2
            // is written as 2.
            initialValues.Add(CurrentProject.Configuration.TextPointJustificationFieldName, (int)newLabel.Justification);

            CompleteCreate(definitionPoint, initialValues, CurrentProject.TargetLayer);
        }

        private bool CanPlaceNewLabel(MapPoint definitionPoint)
        {
            if (CurrentProject.EditArea != null && !EsriUtils.IsVertexInside(CurrentProject.EditArea, definitionPoint))
            {
                if (_messageBoxServiceFactory().Show(Messages.M102, Messages.AttentionExclamation, MessageBoxButton.YesNoCancel, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
                {
                    Messenger.Default.Send(new ShowEditAreaMessage());
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Yields the text attribute of each target-layer feature that has that field, in layer
        /// order; the query is lazy and runs when the model enumerates it.
        /// </summary>
        private IEnumerable<string> GetUniqueLabelValues()
        {
            string textField = CurrentProject.Configuration.TextPointTextFieldName;
            return CurrentProject.TargetLayer.Features.Where(x => x.Attributes.ContainsKey(textField)).Select(x => x.Attributes[textField].ToString());
        }

        private Graphic CreateDefinitionPointMarker(MapPoint labelDefinitionPoint)
        {
            // Copies the coordinates into a new point, so the marker does not share the geometry
            // object passed in; the cross style is drawn rotated by 45 degrees.
            Graphic tempMarker = new Graphic { Geometry = new MapPoint(labelDefinitionPoint.X, labelDefinitionPoint.Y) };
            tempMarker.Symbol = new SimpleMarkerSymbol
            {
                Color = new SolidColorBrush(UserSymbolSettings.SnapVertexColor),
                Angle = 45,
                Style = SimpleMarkerSymbol.SimpleMarkerStyle.Cross
            };

            return tempMarker;
        }
    }
}
