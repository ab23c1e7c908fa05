using Welnevel.Ted.Editor.Managers.Projects;

namespace Welnevel.Ted.Editor.Extensions
{
    public static class TocItemViewModelExtensions
    {
        /// <summary>
        /// The item as a layer entry, or null when it is a group.
        /// </summary>
        public static TocLayerViewModel AsTocLayer(this TocItemViewModel tocItem)
        {
            return tocItem as TocLayerViewModel;
        }

        /// <summary>
        /// The item as a group entry, or null when it is a layer.
        /// </summary>
        public static TocGroupViewModel AsTocGroup(this TocItemViewModel tocItem)
        {
            return tocItem as TocGroupViewModel;
        }
    }
}
