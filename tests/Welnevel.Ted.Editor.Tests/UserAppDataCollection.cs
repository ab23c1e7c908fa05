using Xunit;

namespace Welnevel.Ted.Editor.Tests
{
    /// <summary>
    /// Tests that write the user's application-data folder, or change the entry assembly that names
    /// it, run one at a time.
    /// </summary>
    [CollectionDefinition(Name, DisableParallelization = true)]
    public class UserAppDataCollection
    {
        public const string Name = "UserAppData";
    }
}
