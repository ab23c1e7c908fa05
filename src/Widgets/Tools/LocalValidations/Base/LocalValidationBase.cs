/*
 * Base for ribbon tools that run a local validation once over line layers, within the part of the
 * edit area visible on the map. PerformToolOperation checks that an edit area exists and clips it
 * to the current map extent. The subclass's Validate then produces findings as layer, feature and
 * point-list triples. These are published through the messenger as LocalErrorInfo objects, and the
 * count is reported in a message box. Subclasses supply Validate and may change the layer set by
 * overriding GetTocLayersForValidation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Mvvm;
using ESRI.ArcGIS.Client.Geometry;
using Welnevel.Ted.Editor.Assets;
using Welnevel.Ted.Editor.Helpers;
using Welnevel.Ted.Editor.Managers.Projects;
using Welnevel.Ted.Editor.MessengerMessages;
using Welnevel.Ted.Editor.Mvvm;
using Welnevel.Ted.Editor.Ribbon;
using Welnevel.Ted.Editor.Services.API;
using Welnevel.Ted.Editor.Widgets.MapWindow;
using Welnevel.Ted.Editor.Widgets.Tools.Base;
using Welnevel.Ted.Model.Enums;
using WELNEVEL.Commons.FontIcons;

namespace Welnevel.Ted.Editor.Widgets.Tools.LocalValidations.Base
{
    public abstract class LocalValidationBase : SingleRunRibbonToolBase
    {
        private readonly IMapControl _mapControl;
        private readonly IGeometryService _geometryService;
        private readonly Func<IMessageBoxService> _messageBoxServiceFactory;

        private readonly string _validationName;
        private readonly string _validationTitle;

        protected LocalValidationBase(IProjectManager projectManager, IMapControl mapControl, IGeometryService geometryService, Func<IMessageBoxService> messageBoxServiceFactory,
            string caption, RibbonPosition group, int order, FontIcon icon)
            : base(projectManager, caption, group, order, icon)
        {
            _mapControl = mapControl;
            _geometryService = geometryService;
            _messageBoxServiceFactory = messageBoxServiceFactory;

            _validationTitle = caption;
            // The name joins the localised local prefix and the caption; it labels both the
            // published result and every error entry.
            _validationName = $"{Messages.Local} – {_validationTitle}";
        }

        /// <summary>
        /// Sealed, so subclasses cannot change this flow, only Validate and the choice of layers.
        /// </summary>
        protected sealed override void PerformToolOperation()
        {
            if (CurrentProject.EditArea == null)
            {
                _messageBoxServiceFactory().ShowWarning(Messages.M092);
                return;
            }

            // The as-cast yields null whenever the intersection result is null or not a Polygon.
            // In that case no validation runs, but an empty result is still published and reported
            // as zero errors.
            Polygon visibleEditArea = _geometryService.Intersection(CurrentProject.EditArea, _mapControl.Map.Extent) as Polygon;

            List<Tuple<TocLayerViewModel, TedFeature, IList<MapPoint>>> errors = visibleEditArea != null
                ? Validate(GetTocLayersForValidation().ToList(), visibleEditArea).ToList()
                : new List<Tuple<TocLayerViewModel, TedFeature, IList<MapPoint>>>();

            Messenger.Default.Send(new LocalValidationResultMessage(_validationName,
                errors.Select(x => new LocalErrorInfo(x.Item1, x.Item2, _validationName, x.Item3)).ToList()));

            ShowValidationFinishedMessage(errors.Count);
        }

        protected abstract IEnumerable<Tuple<TocLayerViewModel, TedFeature, IList<MapPoint>>> Validate(IList<TocLayerViewModel> tocLayers, Polygon validationArea);

        protected virtual IEnumerable<TocLayerViewModel> GetTocLayersForValidation()
        {
            // Only editable polygonize-input layers that initialised successfully and have line
            // geometry are validated; the cast assumes each of them is a TedFeatureLayer.
            return CurrentProject.TocLayers.Where(x => x.CanBeEditable && x.IsPolygonizeInput && !x.InitializationFailed)
              .Where(x => ((TedFeatureLayer)x.TedLayer).GeometryType == GeometryTypeEnum.Line);
        }

        private void ShowValidationFinishedMessage(int errorsCount)
        {
            string message = string.Format(Messages.M093, _validationTitle);
            // The count picks one of four texts. Zero is appended after a space, and one uses a
            // fixed text on a new line. Two to four and five or more each format the count on a
            // new line; for example, 3 errors gives M096 formatted with 3.
            if (errorsCount == 0)
            {
                message += " " + Messages.M094;
            }
            else if (errorsCount == 1)
            {
                message += Environment.NewLine + Messages.M095;
            }
            else if (errorsCount < 5)
            {
                message += Environment.NewLine + string.Format(Messages.M096, errorsCount);
            }
            else
            {
                message += Environment.NewLine + string.Format(Messages.M097, errorsCount);
            }

            _messageBoxServiceFactory().ShowInfo(Messages.Done, message);
        }
    }
}
