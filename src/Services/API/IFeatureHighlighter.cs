using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ESRI.ArcGIS.Client;
using ESRI.ArcGIS.Client.Geometry;
using StructureMap;
using Welnevel.Ted.Editor.Managers.Projects;
using Symbol = ESRI.ArcGIS.Client.Symbols.Symbol;

namespace Welnevel.Ted.Editor.Services.API
{
    /// <summary>
    /// Service that provides the ability to highlight features that are on the map, as well as to flash those features, provided by the <see cref="Container"/>.<br/>
    /// </summary>
    /// <remarks>
    /// Highlights are removed upon changing HighlightSelectionOnMap parameters in Settings.<br/>
    /// These parameters can be obtained in the HighlightSelectionOnMapOptions properties of Settings.<br/><br/>
    /// Also, highlights are removed when a map zoom or map navigation is performed.
    /// </remarks>
    public interface IFeatureHighlighter
    {
        /// <summary>
        /// Creates a highlight graphic for the feature.
        /// </summary>
        void HighlightFeature(TedFeature feature);
 
        /// <summary>
        /// Creates a highlight graphic for the geometry.
        /// </summary>
        void HighlightGeometry(Geometry geometry, Symbol symbol);

        /// <summary>
        /// Removes all highlights that are on the map.
        /// </summary>
        void RemoveAllHighlights();

        /// <summary>
        /// Removes a highlight with a matching geometry, if such highlight exists.
        /// </summary>
        void RemoveHighlight(Geometry geometry);

        /// <summary>
        /// Flashes the map features.
        /// </summary>
        /// <param name="feature"></param>
        /// <param name="flashInterval">Length of time in milliseconds </param>
        /// <param name="flashCount">Number of times that the feature should toggle visibility.</param>
        /// <param name="cancellationToken">A token used to indicate that the flashing should be canceled.</param>
        Task FlashFeature(TedFeature feature, CancellationToken cancellationToken,int flashInterval = 300, int flashCount = 2);

        /// <summary>
        /// Flashes the map features.
        /// </summary>
        /// <param name="features"></param>
        /// <param name="flashInterval">Length of time in milliseconds </param>
        /// <param name="flashCount">Number of times that the feature should toggle visibility.</param>
        /// <param name="cancellationToken">A token used to indicate that the flashing should be canceled.</param>
        Task FlashFeatures(IList<TedFeature> features, CancellationToken cancellationToken, int flashInterval = 300, int flashCount = 2);

        /// <summary>
        /// Flashes the map geometry.
        /// </summary>
        /// <param name="geometry"></param>
        /// <param name="symbol"></param>
        /// <param name="flashInterval">Length of time in milliseconds </param>
        /// <param name="flashCount">Number of times that the feature should toggle visibility.</param>
        /// <param name="cancellationToken">A token used to indicate that the flashing should be canceled.</param>
        Task FlashGeometry(Geometry geometry, Symbol symbol, CancellationToken cancellationToken, int flashInterval = 300, int flashCount = 2);

        /// <summary>
        /// Flashes the map geometries that belongs into a <paramref name="graphics"/> list.
        /// </summary>
        /// <param name="graphics"></param>
        /// <param name="flashInterval">Length of time in milliseconds </param>
        /// <param name="flashCount">Number of times that the feature should toggle visibility.</param>
        /// <param name="cancellationToken">A token used to indicate that the flashing should be canceled.</param>
        Task FlashGraphics(IList<Graphic> graphics, CancellationToken cancellationToken, int flashInterval = 300, int flashCount = 2);
    }
}
