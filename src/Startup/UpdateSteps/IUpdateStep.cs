using System;
using StructureMap;

namespace Welnevel.Ted.Editor.Startup.UpdateSteps
{
    /// <summary>
    /// A single step of the stepwise update between versions; each step moves the editor to its
    /// TargetVersion and can undo that change.
    /// </summary>
    public interface IUpdateStep
    {
        /// <summary>
        /// Gets the version which is aimed by this step. This means that the changes
        /// within this step should transform T-EDitor to this version.
        /// </summary>
        Version TargetVersion { get; }

        /// <summary>
        /// Applies all changes which should transform TED to the TargetVersion.
        /// </summary>
        /// <remarks>Wherever possible use the constructor injection to get all services you need.
        /// The step is created via Container</remarks>
        void Apply();

        /// <summary>
        /// Reverts all changes which this step applied.
        /// </summary>
        void Revert();
    }
}
