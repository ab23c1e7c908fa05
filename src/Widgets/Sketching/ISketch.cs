using System;
using ESRI.ArcGIS.Client;
using ESRI.ArcGIS.Client.Geometry;
using StructureMap;

namespace Welnevel.Ted.Editor.Widgets.Sketching
{
    /// <summary>
    /// Sketch object with exposed functionality and events. Used within the <see cref="SketchService"/>, provided by the <see cref="Container"/>.
    /// It is recommended to use the <see cref="SketchService"/> instead of accessing ISketch instance.
    /// </summary>
    /// <remarks>Do not call any methods or properties before the application started.</remarks>
    public interface ISketch
    {
        /// <summary>
        /// Activates the sketching and prepares a new sketch based on the paramteres.
        /// In the end of the drawing the <see cref="DrawCompleted"/> event is raised.
        /// </summary>
        /// <param name="sketchType">Type of new sketch, cannot be <c>null</c></param>
        /// <param name="renderer">Renderer instance used for sketching, <c>null</c> for default rendering</param>
        /// <param name="sketchArea">Area where the sketching is allowed to happen.
        /// If <c>null</c>, a full environemt is used.</param>
        /// <param name="useSnapping"><c>True</c> if snapping should be used while sketching.</param>
        void Activate(SketchType sketchType, IRenderer renderer, Polygon sketchArea, bool useSnapping = true, bool fillZ = true);

        /// <summary>
        /// Deactivates the sketching.
        /// </summary>
        /// <remarks><see cref="DrawCompleted"/> is not raised.</remarks>
        void Deactivate();

        /// <summary>
        /// Event that is raised when a drawing operation is completed, regardless of whether the operation was successfull, cancelled or failed.<br/>
        /// </summary>
        event EventHandler<SketchCompletedEventArgs> DrawCompleted;

        /// <summary>
        /// An event that is raised when the ActiveSegmentIndex property changes.
        /// </summary>
        event EventHandler<SketchActiveSegmentChangedEventArgs> ActiveSegmentChanged;

        /// <summary>
        /// An event that is raised when sketching is activated.
        /// </summary>
        event EventHandler Activated;

        /// <summary>
        /// An event that is raised when sketching is deactivated.
        /// </summary>
        event EventHandler Deactivated;

        /// <summary>
        /// Raised if a vertices has been added to the sketching geometry, while it was positioned outside the SketchArea.
        /// </summary>
        event EventHandler SketchingOutsideSketchArea;
    }

    /// <summary>
    /// Defines valid sketch types.
    /// </summary>
    public enum SketchType
    {
        /// <summary>
        /// A point sketch.
        /// </summary>
        Point,

        /// <summary>
        /// A polyline sketch.
        /// </summary>
        Line,

        /// <summary>
        /// A rectangle (polygon) sketch.
        /// </summary>
        Rectangle,

        /// <summary>
        /// A polygon sketch.
        /// </summary>
        Polygon,
    }
}
