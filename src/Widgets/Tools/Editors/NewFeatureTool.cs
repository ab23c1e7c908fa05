/*
 * Creates a new feature in the project's target layer by letting the user draw it. Activation
 * checks that the layer can store the feature type code, subscribes to the sketch events and
 * starts the sketch with a shape chosen from the layer's geometry type. When drawing completes,
 * the geometry is passed to CompleteCreate together with the type code, if the target TOC entry
 * defines one. Leaving the edit area while drawing only triggers a warning prompt.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using DevExpress.Mvvm;
using ESRI.ArcGIS.Client;
using ESRI.ArcGIS.Client.Geometry;
using Welnevel.Ted.Editor.Assets;
using Welnevel.Ted.Editor.Exceptions;
using Welnevel.Ted.Editor.Managers.Projects;
using Welnevel.Ted.Editor.MessengerMessages;
using Welnevel.Ted.Editor.Ribbon;
using Welnevel.Ted.Editor.Widgets.MapWindow;
using Welnevel.Ted.Editor.Widgets.Sketching;
using Welnevel.Ted.Editor.Widgets.Snapping;
using Welnevel.Ted.Editor.Widgets.Tools.Editors.Base;
using Welnevel.Ted.Model.Enums;

namespace Welnevel.Ted.Editor.Widgets.Tools.Editors {
    public class NewFeatureTool : EditorToolWithTargetLayer {
        private readonly Func<IMessageBoxService> _messageBoxServiceFactory;
        private readonly ISketch _sketch;

        /// <summary>
        /// Captured at activation, so the feature is created in the layer the sketch was started
        /// for, even if the project's target changes later.
        /// </summary>
        private TedFeatureLayer _targetLayer;

        public NewFeatureTool(IProjectManager projectManager, ISnapManager snapManager, IMapControl mapControl, ISketch sketch, Func<IMessageBoxService> messageBoxServiceFactory) : base(
            projectManager, snapManager, mapControl, EditorTargetLayerType.NonTextual, Messages.NewFeature, RibbonPosition.BasicTools, 0, ApplicationIcons.NewFeatureToolIcon) {
            _sketch = sketch;
            _messageBoxServiceFactory = messageBoxServiceFactory;
        }

        protected override void ActivateCore() {
            // When the target TOC entry carries a feature type code, the target layer must have
            // the configured field to store it. Otherwise activation throws
            // ToolActivationException before anything is subscribed.
            if (CurrentProject.TargetTocLayer.FeatureTypeCode.HasValue &&
                    !CurrentProject.TargetLayer.LayerInfo.Fields.Exists(x => x.FieldName == CurrentProject.Configuration.FeatureTypeCodeFieldName)) {
                throw new ToolActivationException(String.Format(Assets.Messages.M002, CurrentProject.TargetTocLayer.Name,
                    CurrentProject.Configuration.FeatureTypeCodeFieldName));
            }
            _targetLayer = CurrentProject.TargetLayer;
            _sketch.DrawCompleted += _sketch_DrawCompleted;
            _sketch.SketchingOutsideSketchArea += _sketch_SketchingOutsideSketchArea;

            // The sketch gets the layer's renderer, the edit area and whether the layer has Z, and
            // it reports leaving the edit area through SketchingOutsideSketchArea.
            _sketch.Activate(GetSketchType(_targetLayer.GeometryType), _targetLayer.GetRenderer(), CurrentProject.EditArea, true, _targetLayer.LayerInfo.HasZ);
        }

        protected override void DeactivateCore() {
            _sketch.SketchingOutsideSketchArea -= _sketch_SketchingOutsideSketchArea;
            _sketch.DrawCompleted -= _sketch_DrawCompleted;
            _sketch.Deactivate();
            // Cleared so that no stale layer stays referenced between activations.
            _targetLayer = null;
        }

        private void _sketch_DrawCompleted(object sender, SketchCompletedEventArgs e) {
            var properties = new Dictionary<string, object>();
            // The type code is read again at completion, and it is added under the configured
            // field name only when present.
            if (CurrentProject.TargetTocLayer.FeatureTypeCode.HasValue) {
                properties.Add(CurrentProject.Configuration.FeatureTypeCodeFieldName, CurrentProject.TargetTocLayer.FeatureTypeCode);
            }
            CompleteCreate(e.Result, properties, _targetLayer);
        }

        /// <summary>
        /// The sketch is not cancelled here. Answering Yes only asks for the edit area to be shown.
        /// </summary>
        private void _sketch_SketchingOutsideSketchArea(object sender, EventArgs e) {
            if (_messageBoxServiceFactory().Show(Messages.M102, Messages.AttentionExclamation, MessageBoxButton.YesNoCancel,
                        MessageBoxImage.Warning) == MessageBoxResult.Yes) {
                Messenger.Default.Send(new ShowEditAreaMessage());
            }
        }

        /// <summary>
        /// Maps layer geometry types to sketch shapes; for example, a HranicniBod layer is drawn as
        /// a polygon. Any type not listed throws ArgumentOutOfRangeException, so activating the
        /// tool on such a layer fails.
        /// </summary>
        private SketchType GetSketchType(GeometryTypeEnum geometryType) {
            switch (geometryType) {
                case GeometryTypeEnum.VyznamnyBod:
                case GeometryTypeEnum.TextovyBod:
                    return SketchType.Point;
                case GeometryTypeEnum.DiskretniBod:
                    return SketchType.Line;
                case GeometryTypeEnum.HranicniBod:
                    return SketchType.Polygon;
                default:
                    throw new ArgumentOutOfRangeException("geometryType", String.Format("Je nutné doplnit získávání SketchType pro typ geometrie: {0}", geometryType));
            }
        }
    }
}
