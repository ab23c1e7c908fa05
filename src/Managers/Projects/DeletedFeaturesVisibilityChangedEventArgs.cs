/*
 * Carries a flag saying whether deleted features are shown, together with a field name, for a
 * visibility-change notification.
 */
namespace Welnevel.Ted.Editor.Managers.Projects
{
	public class DeletedFeaturesVisibilityChangedEventArgs : System.EventArgs
	{
		public bool ShowDeletedFeatures { get; private set; }

		public string DeletorFieldName { get; private set; }

		public DeletedFeaturesVisibilityChangedEventArgs(bool showDeletedFeatures, string deletorFieldName)
		{
			ShowDeletedFeatures = showDeletedFeatures;
			DeletorFieldName = deletorFieldName;
		}
	}
}
