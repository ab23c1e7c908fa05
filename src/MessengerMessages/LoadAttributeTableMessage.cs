/*
 * Immutable payload naming a table-of-contents layer and, optionally, one feature of it; the
 * feature defaults to null.
 */
using Welnevel.Ted.Editor.Managers.Projects;

namespace Welnevel.Ted.Editor.MessengerMessages
{
    public class LoadAttributeTableMessage
    {
        public readonly TocLayerViewModel TocLayer;
        public readonly TedFeature Feature;

        public LoadAttributeTableMessage(TocLayerViewModel tocLayer, TedFeature feature = null)
        {
            TocLayer = tocLayer;
            Feature = feature;
        }
    }
}
