using System;
using Welnevel.Ted.Editor.Managers.Projects;
using StructureMap;

namespace Welnevel.Ted.Editor.Widgets.Tools.Base
{
    /// <summary>
    /// Common interface for all tools. Mostly used by the tool factories - ToolProvider. ToolProvider are provided by the
    /// <see cref="Container"/>. As a developer you can write your own factory or you can derive
    /// your tool from existing classes (e.g. <see cref="EditorTool"/>).
    /// </summary>
    /// <remarks>When writing your own tool please make sure that the constructor is getting only
    /// the dependencies which are NOT PART OF THE OPENED PROJECT or are PART OF THE PROJECT
    /// but e.g. ITedModel while you don't know if it was opened or not or EPSG when you access a lot
    /// of coordinates. Right now there is a failover code for those situations, but this might change
    /// with the further development of TED.</remarks>
    public interface ITool
    {
        /// <summary>
        /// Whether the tool is currently activated.
        /// </summary>
        bool IsToolActive { get; }

        /// <summary>
        /// Activates the tool. The sequence first ask the tool whether it is allowed to activate itself
        /// via the property <see cref="CanBeActivated"/>. If allowed the tool raises a <see cref="PreviewActivation"/>
        /// event to determine whether the calling subject has any objections, and deactivate itself in that 
        /// case. Then the <see cref="Activate"/> is called only when the tool is really allowed to start.
        /// </summary>
        void Activate();

        /// <summary>
        /// Deactivates the tool.
        /// </summary>
        void Deactivate();

        /// <summary>
        /// Reactivates the tool, causes the tool to clean up all inner structures including all ToolTips,
        /// messages, drawing, associated graphical objects and close all tool's windows.
        /// </summary>
        void Reactivate();

        /// <summary>
        /// Checks the existence of the opened project and other prerequisites and returns the result of the checks.
        /// </summary>
        bool CanBeActivated();

        /// <summary>
        /// Event which can be listened by the external subject to determine when the tool is trying to activate
        /// its sketching.
        /// </summary>
        event EventHandler PreviewActivation;

        /// <summary>
        /// Event which is raised when the tool is activated or deactivated.
        /// </summary>
        event EventHandler<ActivationChangedEventArgs> ActivatitonChanged;
    }
}
