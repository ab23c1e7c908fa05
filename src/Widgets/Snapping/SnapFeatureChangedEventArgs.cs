/*
 * Event data for a change of the snapped feature, copied from a SnapPair; a null pair yields a
 * null Feature and Vertex.
 */
using ESRI.ArcGIS.Client.Geometry;
using Welnevel.Ted.Editor.Managers.Projects;

namespace Welnevel.Ted.Editor.Widgets.Snapping
{
    public class SnapFeatureChangedEventArgs
    {
        public TedFeature Feature { get; private set; }
        public MapPoint Vertex { get; private set; }

        public SnapFeatureChangedEventArgs(SnapPair snapPair)
        {
            Feature = snapPair != null && snapPair.Feature != null ? snapPair.Feature : null;
            Vertex = snapPair != null ? snapPair.SnapVertex : null;
        }
    }
}
