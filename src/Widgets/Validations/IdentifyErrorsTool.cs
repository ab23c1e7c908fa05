/*
 * Map tool that selects validation errors by clicking. While active, it shows a selection cursor
 * and handles map clicks. Each click is turned into a small map-space envelope, and the matching
 * errors are sent as a SelectValidationErrorMessage for view models to handle. Errors from the
 * current project come first; locally added errors are checked only when no project error is hit.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using ESRI.ArcGIS.Client.Geometry;
using DevExpress.Mvvm;
using Welnevel.Ted.Editor.Assets;
using Welnevel.Ted.Editor.Helpers;
using Welnevel.Ted.Editor.MessengerMessages;
using Welnevel.Ted.Editor.Widgets.MapWindow;
using Welnevel.Ted.Editor.Widgets.Tools.Base;
using Welnevel.Ted.Editor.Widgets.Tools.LocalValidations;
using Welnevel.Ted.Editor.Managers.Projects;

namespace Welnevel.Ted.Editor.Widgets.Validations
{
    public class IdentifyErrorsTool : ToolBase
    {
        private readonly IMapControl _mapControl;

        /// <summary>
        /// Holds local errors, which build up across AddLocalErrors calls until ClearLocalErrors
        /// empties them.
        /// </summary>
        private IList<LocalErrorInfo> _localErrors;

        public IdentifyErrorsTool(IProjectManager projectManager, IMapControl mapControl)
            : base(projectManager, string.Empty)
        {
            this._mapControl = mapControl;
            _localErrors = new List<LocalErrorInfo>();
        }

        public void AddLocalErrors(IEnumerable<LocalErrorInfo> localErrors)
        {
            foreach (var localError in localErrors)
            {
                _localErrors.Add(localError);
            }
        }

        public void ClearLocalErrors()
        {
            _localErrors.Clear();
            _localErrors = new List<LocalErrorInfo>();
        }

        protected override void ActivateCore()
        {
            _mapControl.Map.Cursor = CustomCursors.SelectionInfo;
            _mapControl.Map.MouseClick += Map_MouseClick;
        }

        protected override void DeactivateCore()
        {
            // Undoes ActivateCore. Without unsubscribing, clicks would still select errors after
            // the tool is switched off.
            _mapControl.Map.MouseClick -= Map_MouseClick;
            _mapControl.Map.Cursor = Cursors.Arrow;
        }

        private void Map_MouseClick(object sender, ESRI.ArcGIS.Client.Map.MouseEventArgs e)
        {
            // The tolerance is 6 screen pixels each way, so clicks within a 12-pixel square count
            // as hits.
            FindAndRequestSelectionOfUnderlyingError(GetInfoEnvelope(e.ScreenPoint, 6));
        }

        /// <summary>
        /// Finds the errors under the given envelope and requests their selection. The request is sent as a message that is handled in view models.
        /// </summary>
        /// <param name="infoEnvelope"></param>
        private void FindAndRequestSelectionOfUnderlyingError(Envelope infoEnvelope)
        {
            // A project error matches when any of its detail points lies inside the envelope. The
            // whole error is then selected.
            var errors = CurrentProject.ValidationErrors.Where(validationResult => validationResult.Details.Any(detail => infoEnvelope.Contains(detail.X, detail.Y))).ToList();

            if (errors.Any())
            {
                Messenger.Default.Send(new SelectValidationErrorMessage(errors));
                return;
            }

            // No message is sent when neither source has an error under the click.
            var errorFromLocalDb = _localErrors.Where(error => infoEnvelope.Contains(error.X, error.Y)).ToList();

            if (errorFromLocalDb.Any())
            {
                Messenger.Default.Send(new SelectValidationErrorMessage(errorFromLocalDb));
            }
        }

        private Envelope GetInfoEnvelope(Point centerPoint, int pixelTolerance)
        {
            // Near the left or top edge the square is shifted, not cut. A click at (3, 50) gives x
            // from 0 to 12 and y from 44 to 56, so the box stays 12 pixels wide.
            var xmin = centerPoint.X < pixelTolerance ? 0 : centerPoint.X - pixelTolerance;
            var ymin = centerPoint.Y < pixelTolerance ? 0 : centerPoint.Y - pixelTolerance;
            var xmax = centerPoint.X < pixelTolerance ? 2 * pixelTolerance : centerPoint.X + pixelTolerance;
            var ymax = centerPoint.Y < pixelTolerance ? 2 * pixelTolerance : centerPoint.Y + pixelTolerance;

            // The two screen corners are converted separately, and the map's spatial reference is
            // attached so that Contains compares in map coordinates.
            var envelopeInMapSr = new Envelope(_mapControl.Map.ScreenToMap(new Point(xmin, ymin)), _mapControl.Map.ScreenToMap(new Point(xmax, ymax)));
            envelopeInMapSr.SpatialReference = _mapControl.Map.SpatialReference;
            return envelopeInMapSr;
        }
    }
}
