using System.Collections.Generic;
using System.Threading.Tasks;
using ESRI.ArcGIS.Client.Geometry;
using StructureMap;
using Welnevel.Ted.Editor.Managers.Projects;

namespace Welnevel.Ted.Editor.Services.API
{
    /// <summary>
    /// Defines methods for geometry related operations, provided by the <see cref="Container"/>.
    /// </summary>
    public interface IGeometryService
    {
        /// <summary>
        /// Finds ids of features intersecting the specified geometry in the specified layer.
        /// </summary>
        /// <param name="featureLayer">The feature layer to search.</param>
        /// <param name="geometry">The geometry to search.</param>
        /// <param name="includeVisibleDeleted">Indicates whether to include features that are in Deleted visibility state and have not been marked for deletion yet.
        /// Default is <c>false</c>.</param>
        /// <returns>Returns enumeration of object ids of the matching features (in the no particular order).</returns>
        Task<IEnumerable<object>> GetIntersectingFeaturesIds(TedFeatureLayer featureLayer, ESRI.ArcGIS.Client.Geometry.Geometry geometry, bool includeVisibleDeleted = false);

        /// <summary>
        /// Projects a point from the WKID 102067 to WKID 4326.
        /// </summary>
        /// <param name="point"></param>
        /// <returns>A projected point.</returns>
        Task<MapPoint> ProjectPointFromSJTSKToWGS84Async(MapPoint point);

        /// <summary>
        /// Clips the given geometry to the specified geometry.
        /// </summary>
        /// <param name="geometry1"></param>
        /// <param name="geometry2"></param>
        /// <returns>Return the intersection of geometry1 with geometry2.</returns>
        ESRI.ArcGIS.Client.Geometry.Geometry Intersection(ESRI.ArcGIS.Client.Geometry.Geometry geometry1, ESRI.ArcGIS.Client.Geometry.Geometry geometry2);
    }
}
