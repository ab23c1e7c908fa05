using System.Collections.Generic;

namespace Welnevel.Ted.Editor.Settings
{
    /// <summary>
    /// What the user left set up in a changeset's table of contents and map when closing it:
    /// TOC ids of the layers and groups, and the map extent.
    /// </summary>
    public class ProjectSettings
    {
        public int? TargetLayerId { get; set; }

        public IEnumerable<int> VisibleLayerIds { get; set; }

        public IEnumerable<int> SnappableLayerIds { get; set; }

        public IEnumerable<int> SelectableLayerIds { get; set; }

        public IEnumerable<int> EditableLayerIds { get; set; }

        public IDictionary<int, double> LayerOpacities { get; set; }

        public IEnumerable<int> ExpandedGroupIds { get; set; }

        public double XMin { get; set; }

        public double YMin { get; set; }

        public double XMax { get; set; }

        public double YMax { get; set; }
    }
}
