using System.Resources;

namespace Welnevel.Ted.Editor.Assets
{
    /// <summary>
    /// Texts of the mass coordinate import, kept with the other messages under keys of their own
    /// that the generated Messages class has no properties for.
    /// </summary>
    public static class ImportTexts
    {
        private static ResourceManager _resourceManager;

        private static ResourceManager ResourceManager =>
            _resourceManager ?? (_resourceManager = new ResourceManager("Welnevel.Ted.Editor.Assets.Messages", typeof(Messages).Assembly));

        public static string Completed => ResourceManager.GetString("ImportCompleted");

        public static string InvalidValue => ResourceManager.GetString("ImportInvalidValue");

        public static string NeedsXAndY => ResourceManager.GetString("ImportNeedsXAndY");

        public static string NoPointSelected => ResourceManager.GetString("ImportNoPointSelected");
    }
}
