/*
 * Holds a point import's outcome: the parsed points with their attribute dictionaries, the total
 * record count, and the invalid count derived from the two.
 */
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.Client.Geometry;

namespace Welnevel.Ted.Editor.Services
{
    public class PointParsingResult
    {
        public int TotalRecords { get; private set; }

        public int InvalidRecords { get; private set; }

        public IList<KeyValuePair<MapPoint, IDictionary<string, object>>> Points { get; private set; } 

        public PointParsingResult(int totalRecords,IEnumerable<KeyValuePair<MapPoint, IDictionary<string, object>>> points)
        {
            TotalRecords = totalRecords;
            // force load import!
            Points = points.ToList();
            // Records that produced no point count as invalid; for example, 10 records yielding 7
            // points give 3.
            InvalidRecords = totalRecords - Points.Count;
        }

        public PointParsingResult()
        {
            TotalRecords = 0;
            InvalidRecords = 0;
            // An empty result starts with a real empty list, so callers can read Points without a
            // null check.
            Points = Enumerable.Empty<KeyValuePair<MapPoint, IDictionary<string, object>>>().ToList();
        }
    }
}
