/*
 * Parses coordinate text typed by the user into points for the open project's point target layer
 * and creates them as features. PreviewCommand runs ShowPreview, which hands Text and the target
 * layer's fields to PointParser and wraps the result in a preview view model. ImportCommand then
 * takes the points the user left included in that preview. Preview is the state the two commands
 * share: import is offered only once a preview exists, and it is cleared afterwards. Both commands
 * also require CanBeActivated, which is checked against the project manager each time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using DevExpress.Mvvm;
using ESRI.ArcGIS.Client.Geometry;
using Welnevel.Ted.Editor.Assets;
using Welnevel.Ted.Editor.Docking;
using Welnevel.Ted.Editor.Helpers;
using Welnevel.Ted.Editor.Managers.Projects;
using Welnevel.Ted.Editor.MessengerMessages;
using Welnevel.Ted.Editor.Mvvm;
using Welnevel.Ted.Editor.Ribbon;
using Welnevel.Ted.Editor.Services;
using Welnevel.Ted.Model.Enums;

namespace Welnevel.Ted.Editor.Widgets.ImportCoordinates
{
    /// <summary>
    /// Panel that parses entered coordinates, shows them in the preview and creates the included
    /// points as features of the target layer.
    /// </summary>
    public class MassCoordinateImportViewModel : RibbonEditorPanelViewModel
    {
        private readonly IProjectManager _projectManager;
        private readonly Func<IMessageBoxService> _messageBoxServiceFactory;

        public string Text { get; set; }

        public PointParsingResult ParsingResult { get; private set; }

        public CoordinateImportPreviewViewModel Preview { get; private set; }

        public DelegateCommand PreviewCommand { get; }

        public DelegateCommand ImportCommand { get; }

        public MassCoordinateImportViewModel(IProjectManager projectManager, Func<IMessageBoxService> messageBoxServiceFactory)
            : base(Messages.MassCoordinateImport, ApplicationIcons.MassCoordinateImportIcon, RibbonPosition.Import, 0,
                Messages.ActionDescription_MassCoordinateImport)
        {
            _projectManager = projectManager;
            _messageBoxServiceFactory = messageBoxServiceFactory;
            PreviewCommand = new DelegateCommand(ShowPreview, CanBeActivated);
            // Import needs an existing preview. Because Import sets Preview back to null, each
            // import needs a new preview first.
            ImportCommand = new DelegateCommand(Import, () => Preview != null && CanBeActivated());
        }

        /// <summary>
        /// Points go to a loaded point target layer of the open project.
        /// </summary>
        public override bool CanBeActivated()
        {
            // CurrentProject is read only when a project is open, so with no open project the
            // result is false.
            var targetLayer = _projectManager.IsProjectOpened ? _projectManager.CurrentProject.TargetLayer : null;
            return targetLayer != null && targetLayer.IsLoaded && targetLayer.GeometryType == GeometryTypeEnum.Point;
        }

        private void ShowPreview()
        {
            var errors = new List<string>();
            // errors collects the parser's messages. The preview is still built and shown when
            // there are errors, and the messages follow as one warning.
            ParsingResult = PointParser.Parse(Text, _projectManager.CurrentProject.TargetLayer.LayerInfo.Fields, errors);
            Preview = new CoordinateImportPreviewViewModel(ParsingResult);
            // ParsingResult and Preview have plain private setters, so their change is announced
            // here for the bindings.
            RaisePropertiesChanged(() => ParsingResult, () => Preview);
            if (errors.Any())
            {
                _messageBoxServiceFactory().ShowWarning(string.Join(Environment.NewLine, errors));
            }
        }

        /// <summary>
        /// Points outside the edit area are left out as CopyAndPasteTool leaves out features; the
        /// rest are created in one change set, so one undo removes them all.
        /// </summary>
        private void Import()
        {
            var points = Preview.ImportPoints.Where(x => x.IncludeToImport).ToList();
            var editArea = _projectManager.CurrentProject.EditArea;
            // A null edit area lets every point through.
            var inside = points.Where(x => editArea == null || editArea.IsVertexInside(x.Point)).ToList();
            // This check comes before the edit-area one, so an empty selection only warns and
            // never asks about the edit area.
            if (!points.Any())
            {
                _messageBoxServiceFactory().ShowWarning(ImportTexts.NoPointSelected);
                return;
            }
            if (!inside.Any())
            {
                // Yes opens the edit area through the messenger; No and Cancel just end the import
                // without creating anything.
                if (_messageBoxServiceFactory().Show(Messages.M116, Messages.AttentionExclamation,
                        MessageBoxButton.YesNoCancel, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
                {
                    Messenger.Default.Send(new ShowEditAreaMessage());
                }
                return;
            }
            // Example: of 5 included points, 2 lie inside. The user is warned once, and then only
            // those 2 are created.
            if (inside.Count < points.Count)
            {
                _messageBoxServiceFactory().ShowWarning(Messages.M117);
            }

            // Each point becomes its geometry paired with its attribute dictionary, and the base
            // class creates them on the target layer.
            CompleteCreate(inside.Select(x => new KeyValuePair<Geometry, IDictionary<string, object>>(x.Point, x.Attributes)),
                _projectManager.CurrentProject.TargetLayer);
            // With Preview null, ImportCommand's condition is false until the next preview.
            Preview = null;
            RaisePropertyChanged(() => Preview);
            _messageBoxServiceFactory().ShowInfo(ImportTexts.Completed);
        }
    }
}
