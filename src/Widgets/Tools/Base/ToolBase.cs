using System;
using System.Threading;
using Welnevel.Ted.Editor.Managers.Projects;

namespace Welnevel.Ted.Editor.Widgets.Tools.Base
{
    /// <summary>
    /// Base class for tools
    /// </summary>
    public abstract class ToolBase : ITool
    {
        /// <summary>
        /// Event raised when the tool activation changed.
        /// </summary>
        public event EventHandler<ActivationChangedEventArgs> ActivatitonChanged;

        /// <summary>
        /// Event raised before the tool will be activated
        /// </summary>
        public event EventHandler PreviewActivation;

        private readonly IProjectManager _projectManager;
        /// <summary>
        /// Replaced on every Activate and Reactivate; ToolCancellationToken throws before the first
        /// Activate because the source is still null.
        /// </summary>
        private CancellationTokenSource _toolCancellationTokenSource;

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

        protected CancellationToken ToolCancellationToken
        {
            get { return _toolCancellationTokenSource.Token; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ToolBase"/> class.
        /// </summary>
        /// <param name="projectManager">project manager</param>
        /// <param name="caption">tool caption</param>
        protected ToolBase(IProjectManager projectManager, string caption)
        {
            Caption = caption;
            _projectManager = projectManager;
        }

        /// <summary>
        /// Gets a value indicating whether this tool is active.
        /// </summary>
        /// <value><c>true</c> if this tool is active; otherwise, <c>false</c>.</value>
        public bool IsToolActive { get; private set; }

        /// <summary>
        /// Activates tool
        /// </summary>
        public void Activate()
        {
            // Activating an active tool is a no-op, so PreviewActivation and ActivatitonChanged
            // fire once per real activation.
            if (IsToolActive)
            {
                return;
            }

            if (!CanBeActivated())
            {
                throw new InvalidOperationException("Tool cannot be activated!");
            }

            FireEvent(PreviewActivation);

            // A fresh source per activation, because a cancelled source stays cancelled and would
            // instantly cancel work started by the new run.
            _toolCancellationTokenSource = new CancellationTokenSource();

            ActivateCore();
            // IsToolActive is set only after ActivateCore succeeds; if it throws, the tool stays
            // inactive and Deactivate will not call DeactivateCore.
            IsToolActive = true;
            FireActivationChanged(true);
        }

        /// <summary>
        /// Reactivates this tool.
        /// </summary>
        public void Reactivate()
        {
            if (!IsToolActive)
            {
                return;
            }

            // Cancel pending work of the old run before tearing down, then create the new source
            // before ActivateCore so the restarted run gets a live token. IsToolActive and the
            // events stay unchanged.
            _toolCancellationTokenSource.Cancel();
            _toolCancellationTokenSource = new CancellationTokenSource();

            DeactivateCore();
            ActivateCore();
        }

        /// <summary>
        /// Deactivates tool
        /// </summary>
        public void Deactivate()
        {
            if (!IsToolActive)
            {
                return;
            }

            // Cancelling first lets awaited operations end with TaskCanceledException instead of
            // acting on the tool after teardown.
            _toolCancellationTokenSource.Cancel();
            DeactivateCore();
            IsToolActive = false;
            FireActivationChanged(false);
        }

        /// <summary>
        /// Checks if tool can be activated
        /// </summary>
        /// <returns><c>true</c> if a project is opened; otherwise, <c>false</c>.</returns>
        public virtual bool CanBeActivated()
        {
            return _projectManager.IsProjectOpened;
        }

        /// <summary>
        /// Called when tool is activating
        /// </summary>
        protected abstract void ActivateCore();

        /// <summary>
        /// Called when tool is deactivating
        /// </summary>
        protected abstract void DeactivateCore();

        private void FireEvent(EventHandler eventHandler)
        {
            if (eventHandler != null)
            {
                eventHandler(this, EventArgs.Empty);
            }
        }

        private void FireActivationChanged(bool isActive)
        {
            if (ActivatitonChanged != null)
            {
                ActivatitonChanged(this, new ActivationChangedEventArgs(isActive));
            }
        }
    }
}
