/*
 * Carries the graphics from before and after a feature-collection change as list copies. Null
 * inputs become empty lists, so neither property is ever null.
 */
using System.Collections.Generic;
using System.Linq;

using ESRI.ArcGIS.Client;

namespace Welnevel.Ted.Editor.Managers.Projects
{
	public class FeaturesCollectionChangedEventArgs : System.EventArgs
	{
		public IList<Graphic> OldFeatures { get; private set; }

		public IList<Graphic> NewFeatures { get; private set; }

		public FeaturesCollectionChangedEventArgs(IEnumerable<Graphic> oldFeatures, IEnumerable<Graphic> newFeatures)
		{
			OldFeatures = oldFeatures?.ToList() ??  Enumerable.Empty<Graphic>().ToList();
			NewFeatures = newFeatures?.ToList() ?? Enumerable.Empty<Graphic>().ToList();
		}
	}
}
