/*
 * Carries the feature lists from before and after a change, with the deleted-features flag and a
 * field name. Both lists are copied when the object is built, so later changes to the source
 * sequences do not show here.
 */
using System.Collections.Generic;
using System.Linq;

namespace Welnevel.Ted.Editor.Managers.Projects
{
	public class FeaturesChangedEventArgs : System.EventArgs
	{
		public bool ShowDeletedFeatures { get; private set; }

		public string DeletorFieldName { get; private set; }

		public IList<TedFeature> OldFeatures { get; private set; }

		public IList<TedFeature> NewFeatures { get; private set; }

		public FeaturesChangedEventArgs(IEnumerable<TedFeature> oldFeatures, IEnumerable<TedFeature> newFeatures, bool showDeletedFeatures, string deletorFieldName)
		{
			ShowDeletedFeatures = showDeletedFeatures;
			DeletorFieldName = deletorFieldName;
			// A null sequence becomes an empty list, so handlers can enumerate either list without
			// checking for null.
			OldFeatures = oldFeatures?.ToList() ??  Enumerable.Empty<TedFeature>().ToList();
			NewFeatures = newFeatures?.ToList() ?? Enumerable.Empty<TedFeature>().ToList();
		}
	}
}
