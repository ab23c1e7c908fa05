using System;
using System.Threading;
using System.Threading.Tasks;
using StructureMap;

namespace Welnevel.Ted.Editor.Managers.Projects
{
    /// <summary>
    /// Manager for Ted Projects. Handles opening and closing of projects via <see cref="Open"/> and <see cref="Close"/> methods. See events
    /// <see cref="ProjectOpening"/>, <see cref="ProjectOpened"/>, <see cref="ProjectClosing"/>, <see cref="ProjectClosed"/> for receiving notifications
    /// about the manager state change.
    /// </summary>
    /// <remarks>Use <see cref="CurrentProject"/>  and <see cref="CurrentProjectId"/> to get access to the current project<br/><br/>
    /// Use <see cref="IsProjectOpening"/> and <see cref="IsProjectOpened"/> to get the current state of the project</remarks>
    public interface IProjectManager
    {
        /// <summary>
        /// Whether the project is opening just now.
        /// </summary>
        bool IsProjectOpening { get; }

        /// <summary>
        /// Whether some project is opened.
        /// </summary>
        bool IsProjectOpened { get; }

        /// <summary>
        /// Id of the currently opened project, <c>null</c> when no project is opened.
        /// </summary>
        /// <remarks>Use IsProjectOpened to determine if the project is opened instead of checking for null value
        /// as it's more readable :-)</remarks>
        int? CurrentProjectId { get; }

        /// <inheritdoc cref="Project"/>
        Project CurrentProject { get; }

        /// <summary>
        /// Opens a project with the given id.
        /// </summary>
        /// <param name="changesetId">Id of the project to be opened</param>
        /// <param name="cancellationToken">CancellationToken for cancelling opening</param>
        Task Open(int changesetId, CancellationToken cancellationToken);

        /// <summary>
        /// Closes the currently opened project.
        /// </summary>
        Task Close();

        /// <summary>
        /// Event which is raised when the project is opening. 
        /// </summary>
        event EventHandler ProjectOpening;
        
        /// <summary>
        /// Event which is raised when the project has been opened. See arguments for more details about the opening.
        /// </summary>
        event EventHandler<ProjectOpenedEventArgs> ProjectOpened;

        /// <summary>
        /// Event which is raised when the opening of a project has failed. See arguments for more details.
        /// </summary>
        event EventHandler<ProjectOpeningFailureEventArgs> ProjectOpeningFailed;

        /// <summary>
        /// Event which is raised when the project is closing.
        /// </summary>
        event EventHandler ProjectClosing;

        /// <summary>
        /// Event which is raised when the project finished closing.
        /// </summary>
        event EventHandler ProjectClosed;

        /// <summary>
        /// Event which is raised when the saving fails. Withing the event the widget can react to the occured error and hadnle it appropriatelly.
        /// </summary>
        event EventHandler SavingFailed;
    }
}
