using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.Client.Geometry;
using Welnevel.Ted.Editor.Managers.Projects;

namespace Welnevel.Ted.Editor.Widgets.Snapping
{
    /// <summary>
    /// One snapped feature with its candidate vertices, one of which is the current snap vertex.
    /// The feature is null for points that belong to no feature (additional snap points).
    /// </summary>
    public class SnapPair
    {
        private readonly IList<MapPoint> _vertices;
        private int _selectedIndex;

        public SnapPair(TedFeature feature, IList<MapPoint> vertices)
        {
            Feature = feature;
            _vertices = vertices.ToList();
        }

        public TedFeature Feature { get; private set; }

        public MapPoint SnapVertex
        {
            get { return _vertices.Count > 0 ? _vertices[_selectedIndex] : null; }
        }

        public int VerticesCount
        {
            get { return _vertices.Count; }
        }

        public bool IsSelectedLastVertex
        {
            get { return _selectedIndex == _vertices.Count - 1; }
        }

        public IEnumerable<MapPoint> GetAllVertices()
        {
            return _vertices;
        }

        /// <summary>
        /// After the last vertex the first one is selected again.
        /// </summary>
        public void SelectNextSnapVertex()
        {
            if (_vertices.Count > 0)
            {
                _selectedIndex = (_selectedIndex + 1) % _vertices.Count;
            }
        }

        /// <summary>
        /// An index outside the vertices is ignored.
        /// </summary>
        public void SelectSnapVertexByIndex(int index)
        {
            if (index >= 0 && index < _vertices.Count)
            {
                _selectedIndex = index;
            }
        }

        /// <summary>
        /// Equal for the same feature and the same candidate vertices (by X and Y), whichever is
        /// selected.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as SnapPair;
            return other != null && Equals(Feature, other.Feature) && _vertices.SequenceEqual(other._vertices);
        }

        public override int GetHashCode()
        {
            return (Feature != null ? Feature.GetHashCode() : 0) ^ _vertices.Count;
        }
    }
}
