using ESRI.ArcGIS.Client.Geometry;

namespace Welnevel.Ted.Editor.Managers.Projects
{
    /// <summary>
    /// A line feature seen as its polyline; a TedFeature of a line layer converts to it by an
    /// explicit cast.
    /// </summary>
    public class PolylineViewModel
    {
        private PolylineViewModel(TedFeature feature)
        {
            Polyline = (Polyline)feature.Geometry;
        }

        public Polyline Polyline { get; private set; }

        public static explicit operator PolylineViewModel(TedFeature feature)
        {
            return new PolylineViewModel(feature);
        }
    }
}
