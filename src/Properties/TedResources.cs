/*
 * Reads three localised strings from the TedResources resource set of this assembly, creating the
 * manager on first use; each property looks its key up on every read, so the current UI culture
 * then decides the text.
 */
using System.Resources;

namespace Welnevel.Ted.Editor.Properties
{
    /// <summary>
    /// Localised texts that the XAML views take through x:Static.
    /// </summary>
    public static class TedResources
    {
        private static ResourceManager _resourceManager;

        private static ResourceManager ResourceManager =>
            _resourceManager ?? (_resourceManager = new ResourceManager("Welnevel.Ted.Editor.Properties.TedResources", typeof(TedResources).Assembly));

        public static string ColFeatureType => ResourceManager.GetString("ColFeatureType");

        public static string Accept => ResourceManager.GetString("Accept");

        public static string Cancel => ResourceManager.GetString("Cancel");
    }
}
