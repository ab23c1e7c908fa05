using ESRI.ArcGIS.Client.Geometry;

namespace Welnevel.Ted.Editor.Managers.Projects
{
    /// <summary>
    /// What is known of a layer's data: the spatial reference its geometries are in.
    /// </summary>
    public class TedLayerData
    {
        public TedLayerData(SpatialReference spatialReference)
        {
            SpatialReference = spatialReference;
        }

        public SpatialReference SpatialReference { get; private set; }
    }
}
