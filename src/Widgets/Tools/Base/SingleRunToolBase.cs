using Welnevel.Ted.Editor.Managers.Projects;
using System;

namespace Welnevel.Ted.Editor.Widgets.Tools.Base
{
    /// <summary>
    /// Base class for one run tools
    /// </summary>
    public abstract class SingleRunToolBase : ITool
    {
        private readonly IProjectManager _projectManager;

        /// <summary>
        /// Gets tool caption
        /// </summary>
        public string Caption { get; private set; }

        /// <summary>
        /// Gets opened project
        /// </summary>
        protected Project CurrentProject
        {
            get { return _projectManager.CurrentProject; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SingleRunToolBase"/> class.
        /// </summary>
        /// <param name="projectManager">The project manager.</param>
        /// <param name="caption">The caption.</param>
        protected SingleRunToolBase(IProjectManager projectManager, string caption)
        {
            Caption = caption;
            _projectManager = projectManager;
        }

        /// <summary>
        /// Gets a value indicating whether this tool is active.
        /// </summary>
        /// <value><c>true</c> if this tool is active; otherwise, <c>false</c>.</value>
        /// <remarks>For single-run tools, will always return false because they are never active.</remarks>
        public bool IsToolActive
        {
            get { return false; }
        }

        /// <summary>
        /// Activates this tool.
        /// </summary>
        /// <exception cref="System.InvalidOperationException">Tool cannot be activated!</exception>
        public void Activate()
        {
            if (!CanBeActivated())
            {
                throw new InvalidOperationException("Tool cannot be activated!");
            }

            // PreviewActivation and ActivatitonChanged(true) are raised before the operation runs,
            // so listeners see the tool briefly as active even though IsToolActive is always
            // false.
            FireActivationEvents(true);
            try
            {
                PerformToolOperation();
            }
            finally
            {
                // Runs in finally so ActivatitonChanged(false) is raised even when the operation
                // throws; without it listeners would be left treating the tool as active.
                FireActivationEvents(false);
            }
        }

        /// <summary>
        /// Deactivates this tool.
        /// </summary>
        public void Deactivate()
        {
        }

        /// <summary>
        /// Skips the deactivation process and activates the tool operation again.
        /// </summary>
        public void Reactivate()
        {
            // Single-run tools keep no active state, so reactivation is just another full run,
            // including the CanBeActivated check and its exception.
            Activate();
        }

        /// <summary>
        /// Determines whether this tool can be activated.
        /// </summary>
        /// <returns><c>true</c> if this tool can be activated; otherwise, <c>false</c>.</returns>
        public virtual bool CanBeActivated()
        {
            return _projectManager.IsProjectOpened;
        }

        /// <summary>
        /// Performs a specific action of this tool.
        /// </summary>
        protected abstract void PerformToolOperation();

        /// <summary>
        /// Occurs before the tool will be activated.
        /// </summary>
        public event EventHandler PreviewActivation;

        /// <summary>
        /// Occurs when the activation process is over.
        /// </summary>
        public event EventHandler<ActivationChangedEventArgs> ActivatitonChanged;

        /// <summary>
        /// PreviewActivation is raised only on the way in; ActivatitonChanged is raised on both
        /// edges.
        /// </summary>
        private void FireActivationEvents(bool isActive)
        {
            if (isActive && PreviewActivation != null)
            {
                PreviewActivation(this, EventArgs.Empty);
            }

            if (ActivatitonChanged != null)
            {
                ActivatitonChanged(this, new ActivationChangedEventArgs(isActive));
            }
        }
    }
}
