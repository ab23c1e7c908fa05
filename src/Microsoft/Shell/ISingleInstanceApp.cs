using System.Collections.Generic;

namespace Microsoft.Shell
{
    /// <summary>
    /// Interface that should be implemented by the <see cref="System.Windows.Application"/> class for
    /// single instance applications
    /// </summary>
    public interface ISingleInstanceApp
    {
        /// <summary>
        /// Signals to an application of single instance mode that it has just been invoked with the specified arguments.
        /// </summary>
        /// <param name="args">Command line arguments</param>
        bool SignalExternalCommandLineArgs(IList<string> args);
    }
}
