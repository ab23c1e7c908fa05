/*
 * Carries one local validation finding to the messenger. It holds the layer, its feature type
 * code, the feature, the validation name, the GUID read from the feature's global ID field, and
 * the points that locate the problem.
 */
using System;
using System.Collections.Generic;
using ESRI.ArcGIS.Client.Geometry;
using NLog;
using Welnevel.Ted.Editor.Managers.Projects;

namespace Welnevel.Ted.Editor.Widgets.Tools.LocalValidations
{
    public class LocalErrorInfo
    {
        public TocLayerViewModel TocLayer { get; private set; }

        public int? LayerFeatureTypeCode { get; private set; }

        public TedFeature ErroredFeature { get; private set; }

        public string ErrorName { get; private set; }

        public Guid FeatureGuid { get; private set; }

        public IList<MapPoint> Details { get; private set; }

        /// <summary>
        /// Where the finding lies: its first point, NaN when it has none.
        /// </summary>
        public double X => Details.Count > 0 ? Details[0].X : double.NaN;

        /// <summary>
        /// Like X, this is NaN when the finding has no points.
        /// </summary>
        public double Y => Details.Count > 0 ? Details[0].Y : double.NaN;

        public LocalErrorInfo(TocLayerViewModel tocLayer, TedFeature erroredFeature, string errorName, IList<MapPoint> details)
        {
            TocLayer = tocLayer;
            LayerFeatureTypeCode = GetFeatureTypeCode(tocLayer);
            ErroredFeature = erroredFeature;
            ErrorName = errorName;
            // A null point list becomes an empty array, so X and Y return NaN instead of failing.
            Details = details ?? new MapPoint[0];
            FeatureGuid = GetFeatureGuid(ErroredFeature, TocLayer);
        }

        private int? GetFeatureTypeCode(TocLayerViewModel tocLayer)
        {
            return ((TedFeatureLayer)tocLayer.TedLayer).FeatureTypeCode;
        }

        private Guid GetFeatureGuid(TedFeature feature, TocLayerViewModel tocLayer)
        {
            TedFeatureLayer tedLayer = (TedFeatureLayer)tocLayer.TedLayer;

            // A feature without the global ID attribute is logged as an error and gets a new
            // random GUID, so it still has an identifier, but a different one on each
            // construction.
            if (!feature.Attributes.ContainsKey(tedLayer.LayerInfo.GlobalIdField))
            {
                LogManager.GetCurrentClassLogger().Error("Pozor - nutno prověřit: Prvek s ID={0} ve vrstvě '{1}' nemá GlobalId!",
                    feature.ObjectId, tedLayer.DisplayName);
                return Guid.NewGuid();
            }

            // The attribute is expected to hold a GUID in string form; both the string cast and
            // the Guid constructor depend on that.
            return new Guid((string)feature.Attributes[tedLayer.LayerInfo.GlobalIdField]);
        }
    }
}
