// Stand-in for the Bootstrapper library (Bootstrap.Bootstrapper.With), written from this program's
// call Bootstrap.Bootstrapper.With.StartupTasks().Start().
namespace Bootstrap
{
    public static class Bootstrapper
    {
        public static BootstrapperExtensions With { get; } = new BootstrapperExtensions();
    }

    /// <summary>
    /// The point where extensions such as the start-up tasks are chosen.
    /// </summary>
    public class BootstrapperExtensions
    {
    }
}
