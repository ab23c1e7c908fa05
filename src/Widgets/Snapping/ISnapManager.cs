using System;
using System.Collections.Generic;
using ESRI.ArcGIS.Client.Geometry;
using StructureMap;

namespace Welnevel.Ted.Editor.Widgets.Snapping
{
    /// <summary>
    /// Manages snapping behavior, provided by the <see cref="Container"/>.
    /// </summary>
    public interface ISnapManager
    {
        /// <summary>
        /// Whether the snapping is enabled or not.
        /// </summary>
        bool IsSnappingEnabled { get; }

        /// <summary>
        /// Feature and vertex pair chosen as the current snap target, set by
        /// SelectSnapVertexByIndex.
        /// </summary>
        SnapPair SelectedSnapPair { get; }

        /// <summary>
        /// Number of invalid snap results. One possible reason of invalid snap results is that the snapped feature overlaps
        /// the drawing layer.
        /// </summary>
        int SnapResultCount { get; }

        /// <summary>
        /// Total number of vertices across all snap candidates; use it as the upper bound when
        /// choosing a vertex index.
        /// </summary>
        int TotalSnapVerticesCount { get; }

        /// <summary>
        /// Fired when the snapping feature has changed.
        /// </summary>
        event EventHandler<SnapFeatureChangedEventArgs> SnapFeatureChanged;

        /// <summary>
        /// Fired when the snapping feature's vertices index has changed.
        /// </summary>
        event EventHandler<SnapFeatureChangedEventArgs> SnapVertexChanged;

        /// <summary>
        /// Enables the snapping of features, also sets the <see cref="SnapMode"/> and optionally <see cref="SnapLayersMode"/>.
        /// </summary>
        /// <param name="snapMode">Mode of snapping (vertices, lines, polygons, text)</param>
        /// <param name="layersMode">Mode of filtering layers for snapping.</param>
        /// <param name="showOrientation">Whether the orientation of line/polygon should be shown</param>
        void EnableSnapping(SnapMode snapMode, SnapLayersMode layersMode = SnapLayersMode.SnappablesOnly, bool showOrientation = false);

        /// <summary>
        /// Disables snapping.
        /// </summary>
        void DisableSnapping();

        /// <summary>
        /// Retrieve all snapping feature - vertex touples.
        /// </summary>
        /// <returns>List of snap results.</returns>
        IEnumerable<SnapPair> GetAllSnapPairs();

        /// <summary>
        /// Changes the snapping mode and layer mode while the snapping is enabled.
        /// </summary>
        /// <param name="snapMode">Mode of snapping (vertices, lines, polygons, text)</param>
        /// <param name="layersMode">Mode of filtering layers for snapping.</param>
        /// <remarks>An invalid value of MapSnapMode will disable snapping.</remarks>
        void ChangeMode(SnapMode snapMode, SnapLayersMode layersMode = SnapLayersMode.SnappablesOnly, bool showOrientation = false);

        /// <param name="additionalSnapPoint">Point to perform snapping against.</param>
        void AddAdditionalSnapPoint(MapPoint additionalSnapPoint);

        /// <summary>
        /// Clears all additional snap points.
        /// </summary>
        void ClearAdditionalSnapPoints();

        /// <summary>
        /// Sets the vertex which should be returned by the <see cref="MouseManager.SnapVertex"/> in the end of the snapping.
        /// </summary>
        /// <param name="vertexIndex">index of the vertex to be used as snap vertex</param>
        void SelectSnapVertexByIndex(int vertexIndex);
    }

    /// <summary>
    /// A mode for filtering snap target layers
    /// </summary>
    public enum SnapLayersMode
    {
        /// <summary>
        /// Only snappable layers should be used as snap targets.
        /// </summary>
        SnappablesOnly,

        /// <summary>
        /// Only editable layers should be used as snap targets.
        /// </summary>
        EditablesOnly,

        /// <summary>
        /// Only selectable layers should be used as snap targets.
        /// </summary>
        SelectablesOnly,

        /// <summary>
        /// All layers should be used as snap targets.
        /// </summary>
        All
    }

    /// <summary>
    /// Provides (empty) enum to make the code independent on the used snapping library.
    /// </summary>
    public enum SnapMode
    {
        /// <summary>
        /// Can snap to vertices.
        /// </summary>
        Vertices = 0,

        /// <summary>
        /// Can snap to lines and polygon edges.
        /// </summary>
        FeaturesExceptPoints = 1,
        
        /// <summary>
        /// Can snap to points, vertices, lines and polygon edges.
        /// </summary>
        Features = 2,

        /// <summary>
        /// Can snap to points, vertices, lines, polygon edges and texts.
        /// </summary>
        FeaturesInclTexts = 3,

        /// <summary>
        /// Can snap to texts.
        /// </summary>
        Texts = 4,
    }
}
