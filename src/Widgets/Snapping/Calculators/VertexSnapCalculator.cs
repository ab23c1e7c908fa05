/*
 * Snaps only to existing vertices. CalculateSnap takes the candidate features from the base class
 * and keeps each feature's vertices that fall inside the snap envelope. It adds the caller's extra
 * snap points inside the envelope under the TedFeature.None key. It then passes this map to the
 * base FindClosestPoints, which chooses the result.
 */
namespace Welnevel.Ted.Editor.Widgets.Snapping.Calculators
{
    using System.Collections.Generic;
    using System.Linq;

    using ESRI.ArcGIS.Client;
    using ESRI.ArcGIS.Client.Geometry;

    using Welnevel.Ted.Editor.Helpers;
    using Welnevel.Ted.Editor.Managers.Projects;

    public class VertexSnapCalculator : SnapCalculatorBase
    {
        public VertexSnapCalculator(Map map, IProjectManager projectManager) : base(map, projectManager)
        {
        }

        protected override IList<SnapPair> CalculateSnap(MapPoint position, Envelope snapEnvelope, IList<TedFeatureLayer> layersForSnap, IEnumerable<MapPoint> additionalSnapPoints)
        {
            IList<TedFeature> candidateFeatures = FindCandidateFeatures(snapEnvelope, layersForSnap);
            IDictionary<TedFeature, IList<MapPoint>> candidatePoints = FindCandidatePoints(snapEnvelope, candidateFeatures, additionalSnapPoints);

            return FindClosestPoints(position, candidatePoints);
        }

        /// <summary>
        /// Features with no vertex in the envelope are left out, so the map is empty when nothing
        /// lies inside it. Dictionary.Add throws ArgumentException if the same feature appears
        /// twice in candidateFeatures.
        /// </summary>
        private IDictionary<TedFeature, IList<MapPoint>> FindCandidatePoints(Envelope snapEnvelope, IList<TedFeature> candidateFeatures, IEnumerable<MapPoint> additionalSnapPoints)
        {
            IList<MapPoint> additionalCandidatePoints = FindAdditionalCandidateSnapPoints(snapEnvelope, additionalSnapPoints);

            if (!candidateFeatures.Any() && !additionalCandidatePoints.Any())
            {
                return new Dictionary<TedFeature, IList<MapPoint>>();
            }

            Dictionary<TedFeature, IList<MapPoint>> result = new Dictionary<TedFeature, IList<MapPoint>>();

            foreach (TedFeature feature in candidateFeatures)
            {
                // The ring lists from GetVertices(true) are flattened into one list per feature
                // before filtering.
                IList<MapPoint> featurePoints = feature
                    .Geometry
                    .GetVertices(true)
                    .SelectMany(x => x)
                    .ToList()
                    .Where(vertex => snapEnvelope.Intersects(vertex.Extent))
                    .ToList();

                if (featurePoints.Any())
                {
                    result.Add(feature, featurePoints);
                }
            }

            if (additionalCandidatePoints.Any())
            {
                result.Add(TedFeature.None, additionalCandidatePoints);
            }

            return result;
        }

        /// <summary>
        /// A null sequence gives an empty list, so callers may pass no extra points.
        /// </summary>
        private IList<MapPoint> FindAdditionalCandidateSnapPoints(Envelope snapEnvelope, IEnumerable<MapPoint> additionalSnapPoints)
        {
            if (additionalSnapPoints == null)
            {
               return Enumerable.Empty<MapPoint>().ToList();
            }

            return additionalSnapPoints.Where(point => snapEnvelope.Intersects(point.Extent)).ToList();
        }
    }
}
