using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;
using ESRI.ArcGIS.Client;
using ESRI.ArcGIS.Client.Geometry;
using Welnevel.Ted.Editor.Controls.Canvas;
using Welnevel.Ted.Editor.Managers.Projects;

namespace Welnevel.Ted.Editor.Widgets.MapWindow
{
    /// <summary>
    /// Interface of a Widget wjich can provide a Map control. See <see cref="MapViewModel"/> for more information.
    /// </summary>
    public interface IMapControl
    {
        /// <summary>
        /// A map object which is actually displayed in the widget. To modify the map settings please use command <see cref="MapOptionsCommand"/>.
        /// </summary>
        Map Map { get; }

        /// <summary>
        /// A graphics layer which is displayed in the map.
        /// </summary>
        GraphicsLayer DrawingLayer { get; }

        /// <summary>
        /// Surface object for drawing of sketches. Use the instance for direct access to the surface, preffer SketchService if possible.
        /// </summary>
        /// <remarks>Do not call this before the widget is opened, use LateDependency to express you need it and get a valid instance.</remarks>
        GalbevexDrawCanvas DrawSurface { get; }

        /// <summary>
        /// Key events coming from the map control, for tools that react to the keyboard while the
        /// map has focus.
        /// </summary>
        event KeyEventHandler KeyDown;
        event KeyEventHandler KeyUp;

        /// <summary>
        /// Whether a map overlay is displayed.
        /// </summary>
        bool HasMapOverlay { get; }

        /// <summary>
        /// Shows a map overlay on top of the Map control.
        /// </summary>
        /// <param name="control">Any ContentControl/Window instance</param>
        void AddMapOverlay(ContentControl control);

        /// <summary>
        /// Removes a given map overlay from the Map control, if it's displayed.
        /// </summary>
        /// <param name="control">Any ContentControl/Window instance</param>
        void RemoveMapOverlay(ContentControl control);

        /// <summary>
        /// Zooms the map to the <see cref="TedFeature"/>
        /// </summary>
        /// <param name="feature"></param>
        Task ZoomToFeatureAsync(TedFeature feature);

        /// <summary>
        /// Pans the map to the <see cref="TedFeature"/>
        /// </summary>
        /// <param name="feature"></param>
        Task PanToFeatureAsync(TedFeature feature);

        /// <summary>
        /// Flashes the <see cref="TedFeature"/> on the map.
        /// </summary>
        /// <param name="feature"></param>
        Task FlashFeatureAsync(TedFeature feature);

        /// <summary>
        /// Zooms the map to the given map scale, keeping the current center.
        /// </summary>
        Task ZoomToScaleAsync(int scale);

        /// <summary>
        /// Zooms the map to the envelope.
        /// </summary>
        /// <param name="envelope"><see cref="Envelope"/></param>
        /// <param name="expand">Whether the envelope may be expanded so the aspect ratio is reflecting
        /// the aspect ration of the Map control.</param> 
        Task ZoomToAsync(Envelope envelope, bool expand = false);

        /// <summary>
        /// Zooms the map to the envelope.
        /// </summary>
        /// <param name="envelope"><see cref="Envelope"/></param>
        /// <param name="cancellationToken">A token used to indicate that the zooming should be cancelled.</param>
        /// <param name="expand">Whether the envelope may be expanded so the aspect ratio is reflecting
        /// the aspect ration of the Map control.</param> 
        Task ZoomToAsync(Envelope envelope, CancellationToken cancellationToken, bool expand = false);
    }
}
