using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Welnevel.Ted.Editor.Managers.Projects;
using ESRI.ArcGIS.Client;
using ESRI.ArcGIS.Client.Geometry;

namespace Welnevel.Ted.Editor.Widgets.Snapping.Calculators
{
	/// <summary>
	/// Snap kalkulátor.
	/// </summary>
	public abstract class SnapCalculatorBase
	{
		#region Fields
		protected const int SnapBuffer = 10;
        protected readonly Map Map;
        private readonly IProjectManager _projectManager;
		#endregion Fields

		#region Constructors
		/// <summary>
		/// Konstruktor.
		/// </summary>
		/// <param name="map">Mapa.</param>
        /// <param name="projectManager">Manažer projektu.</param>
		protected SnapCalculatorBase(Map map, IProjectManager projectManager)
		{
			Map = map;
            _projectManager = projectManager;
		}
		#endregion Constructors
		
		#region Public methods
		/// <summary>
		/// Vypočítá vstřel na základě zadané pozice myši na mapě.
		/// </summary>
		/// <param name="mousePosition">Pozice kurzoru myši na mapě (v obrazovkových souřadnicích).</param>
		/// <param name="layersMode">Mód vrstev použitých pro snap.</param>
        /// <param name="additionalSnapPoints">Body pro snap, které nejsou v mapě.</param>
        /// <param name="buffer">Šířka bufferu kolem bodu pro vyhledávání snap kandidátů. Pokud se nezadá, nebo se zadá nula (nebo blízko nule), použije se výchozí SnapBuffer (10).</param>
		public SnapResult CalculateSnap(Point mousePosition, SnapLayersMode layersMode, IEnumerable<MapPoint> additionalSnapPoints = null, double? buffer = null)
		{
			// Holding Space suppresses snapping: an empty result is returned before any envelope
			// or layer lookup is done.
			if (Keyboard.IsKeyDown(Key.Space))
			{
				return new SnapResult();
			}

			Envelope snapEnvelope = GetSnapEnvelope(mousePosition, buffer);

			return new SnapResult(CalculateSnap(Map.ScreenToMap(mousePosition), snapEnvelope, GetLayersForSnap(layersMode), additionalSnapPoints));
		}

        /// <summary>
        /// Map-coordinate overload: position and buffer are in map units, not screen pixels, so no
        /// screen clamping applies.
        /// </summary>
        public SnapResult CalculateSnap(MapPoint position, SnapLayersMode layersMode, double buffer, IEnumerable<MapPoint> additionalSnapPoints = null)
        {
            if (Keyboard.IsKeyDown(Key.Space))
            {
                return new SnapResult();
            }

            Envelope snapEnvelope = GetSnapEnvelope(position, buffer);

            return new SnapResult(CalculateSnap(position, snapEnvelope, GetLayersForSnap(layersMode), additionalSnapPoints));
        }
		#endregion Public methods
		
		#region Protected methods
		/// <summary>
		/// Vypočítá snap.
		/// </summary>
		/// <param name="position">Pozice kurzoru myši na mapě.</param>
		/// <param name="snapEnvelope">Obdélník pro snap, v němž se hledají objekty</param>
		/// <param name="layersForSnap">Vrstvy, na něž může noda snapovat.</param>
        /// <param name="additionalSnapPoints">Body pro snap, které nejsou v mapě.</param>
		protected abstract IList<SnapPair> CalculateSnap(MapPoint position, Envelope snapEnvelope, IList<TedFeatureLayer> layersForSnap, IEnumerable<MapPoint> additionalSnapPoints);

        /// <summary>
        /// Nalezne snap kandidáty v zadaných vrstvách.
        /// </summary>
        protected virtual IList<TedFeature> FindCandidateFeatures(Envelope snapEnvelope, IList<TedFeatureLayer> layersForSnap)
        {
            List<TedFeature> retVal;

            if (layersForSnap.Any())
            {
                retVal = new List<TedFeature>();

                foreach (TedFeatureLayer layerForSnap in layersForSnap)
                {
                    // text snapujeme jen na anchor point, tento case si handluji na urovni kodu
                    if (layerForSnap is TedTextLayer)
                    {
                        continue;
                    }

                    // Only features with geometry, not deleted, whose extent intersects the
                    // envelope are candidates; extent intersection is coarse, so callers still
                    // filter by actual points.
                    retVal.AddRange(layerForSnap.Features.Where(feature => feature.Geometry != null && !feature.IsDeleted && snapEnvelope.Intersects(feature.Geometry.Extent)));
                }
            }
            else
            {
                // An empty layer list yields an empty list, never null.
                retVal = Enumerable.Empty<TedFeature>().ToList();
            }

            return retVal;
        }

        /// <summary>
		/// Vrátí vzálenost dvou bodů.
		/// </summary>
		/// <param name="pointA">První bod.</param>
		/// <param name="pointB">Druhý bod.</param>
		protected double GetPointDistance(MapPoint pointA, MapPoint pointB)
		{
			// Returns the squared distance; comparisons stay correct because squaring keeps order,
			// and skipping the root saves work. Example: (0,0) to (3,4) gives 25, not 5.
			return Math.Pow(pointA.X - pointB.X, 2) + Math.Pow(pointA.Y - pointB.Y, 2); // vzdálenosti nemusíme odmocnit
		}

		/// <summary>
		/// Najde nejbližší zadané body.
		/// </summary>
		/// <param name="position">Pozice, ke které se hledají nejbližší body.</param>
        /// <param name="candidateFeaturesAndPoints">Body ze kterých hledám ty nejbližší.</param>
		/// <returns>Vrací nejbližší body k zadanému bodu.</returns>
		protected IList<SnapPair> FindClosestPoints(MapPoint position, IDictionary<TedFeature, IList<MapPoint>> candidateFeaturesAndPoints)
		{
            // Null, not an empty list, when there are no candidates; callers must handle both null
            // and empty.
            if (!candidateFeaturesAndPoints.Any())
            {
                return null;
            }

			// najdu nejbližší vzdálenost
			double minDistance = int.MaxValue;
            var candidateFeaturesAndPointsAndDistances = new Dictionary<TedFeature, IList<Tuple<MapPoint, double>>>();
            foreach (var candidateItem in candidateFeaturesAndPoints)
            {
                var candidatePoints = new List<Tuple<MapPoint, double>>();

                foreach (MapPoint candidatePoint in candidateItem.Value)
                {
                    var distance = GetPointDistance(position, candidatePoint);
                    candidatePoints.Add(new Tuple<MapPoint, double>(candidatePoint, distance));

                    // Uses <= so ties keep the latest minimum; all points within 0.01 of it are
                    // collected below.
                    if (distance <= minDistance)
                    {
                        minDistance = distance;
                    }
                }

                candidateFeaturesAndPointsAndDistances.Add(candidateItem.Key, candidatePoints);
            }

			// najdu body odpovídající nejbližší vzdálenosti
            var retVal = new List<SnapPair>();
            foreach (var candidatePointAndDistance in candidateFeaturesAndPointsAndDistances)
            {
                // Every point whose squared distance is within 0.01 of the minimum counts as
                // closest, so several features can share the snap.
                IList<MapPoint> candidatePoints = candidatePointAndDistance.Value.Where(x => Math.Abs(x.Item2 - minDistance) < 0.01).Select(x => x.Item1).ToList();
                if (candidatePoints.Any())
                {
                    // The TedFeature.None key stands for points not belonging to a map feature
                    // (such as additional snap points) and is reported as a null feature.
                    retVal.Add(new SnapPair(candidatePointAndDistance.Key.Equals(TedFeature.None) ? null : candidatePointAndDistance.Key, candidatePoints));
                }
            }

            return retVal;
        }

        /// <summary>
        /// Vrací rozšířený snap obdélník kolem pozice kurzoru myši.
        /// </summary>
        /// <param name="mousePosition">Pozice myši na mapě.</param>
        /// <param name="buffer">Šířka bufferu.</param>
        private Envelope GetSnapEnvelope(Point mousePosition, double? buffer)
        {
            double minx, miny, maxx, maxy;

            // Null falls back to SnapBuffer and a negative buffer is made positive; anything below
            // 0.01 is raised to 0.01 so the envelope never collapses to a point. Example: buffer
            // 10 at (5,5) gives the screen box (0,0)-(15,15) after clamping.
            buffer = Math.Abs(buffer ?? SnapBuffer);
            if (buffer < 0.01)
            {
                buffer = 0.01;
            }

            minx = mousePosition.X - buffer.Value;
            miny = mousePosition.Y - buffer.Value;
            maxx = mousePosition.X + buffer.Value;
            maxy = mousePosition.Y + buffer.Value;

            // Clamps the box to the map control so ScreenToMap is only given points inside the
            // visible area.
            minx = minx > 0 ? minx : 0;
            miny = miny > 0 ? miny : 0;
            maxx = maxx <= Map.ActualWidth ? maxx : Map.ActualWidth;
            maxy = maxy <= Map.ActualHeight ? maxy : Map.ActualHeight;

            // Screen Y grows downward, so the screen minimum maps to the top left of the
            // envelope.
            MapPoint topLeft = Map.ScreenToMap(new Point(minx, miny));
            MapPoint bottomRight = Map.ScreenToMap(new Point(maxx, maxy));

            return new Envelope(topLeft, bottomRight);
        }

        protected Envelope GetSnapEnvelope(MapPoint position, double buffer)
        {
            // Same normalisation as the screen overload: sign is dropped and the minimum is 0.01
            // map units.
            if (buffer < 0)
            {
                buffer *= -1;
            }
            if (buffer < 0.01)
            {
                buffer = 0.01;
            }

            double minx = position.X - buffer;
            double miny = position.Y - buffer;
            double maxx = position.X + buffer;
            double maxy = position.Y + buffer;

            var bottomLeft = new MapPoint(minx, miny);
            var topRight = new MapPoint(maxx, maxy);

            return new Envelope(bottomLeft, topRight);
        }

	    /// <summary>
        /// Vrací vrstvy pro snap.
        /// </summary>
        /// <param name="layersMode">Mód.</param>
        private IList<TedFeatureLayer> GetLayersForSnap(SnapLayersMode layersMode)
        {
            IEnumerable<TocLayerViewModel> layers;

            if (layersMode == SnapLayersMode.SelectablesOnly)
            {
                layers = _projectManager.CurrentProject.SelectableTocLayers;
            }
            else if (layersMode == SnapLayersMode.SnappablesOnly)
            {
                layers = _projectManager.CurrentProject.SnappableTocLayers;
            }
            else if (layersMode == SnapLayersMode.EditablesOnly)
            {
                // Editable mode means layers that are both snappable and editable.
                layers = _projectManager.CurrentProject.SnappableTocLayers.Intersect(_projectManager.CurrentProject.EditableTocLayers);
            }
            else if (layersMode == SnapLayersMode.All)
            {
                layers = _projectManager.CurrentProject.TocLayers;
            }
            else
            {
                // Every SnapLayersMode value must be handled here; a new value throws until it is
                // added.
                throw new NotSupportedException("Je potřeba doplnit podporu pro nový mód snapování!");
            }

            // vrátím pouze viditelné vrstvy
            return layers.Where(x => x.IsVisible).Select(x => x.TedLayer).OfType<TedFeatureLayer>().ToList();
        }
		#endregion Protected methods
	}
}
