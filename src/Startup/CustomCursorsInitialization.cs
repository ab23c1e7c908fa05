using Bootstrap.Extensions.StartupTasks;
using Welnevel.Ted.Editor.Assets;

namespace Welnevel.Ted.Editor.Startup
{
    /// <summary>
    /// Loads the custom cursors once, before the factory builds the tools that set them.
    /// </summary>
    public class CustomCursorsInitialization : IStartupTask
    {
        public void Run()
        {
            CustomCursors.Init();
        }
    }
}
