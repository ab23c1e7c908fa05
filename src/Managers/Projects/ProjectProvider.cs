/*
 * Defines two event argument types for opening a project. One reports success with the changeset
 * id and the project's map extent. The other reports failure with a reason string. Both take their
 * values in the constructor and expose them through properties with private setters, so handlers
 * receive them read-only.
 */
using System;
using System.ComponentModel;
using System.Windows.Controls;
using DevExpress.Data.Filtering;
using DevExpress.Xpf.Ribbon;
using ESRI.ArcGIS.Client;
using ESRI.ArcGIS.Client.Geometry;
using ESRI.ArcGIS.Client.Local;
using ESRI.ArcGIS.Client.Tasks;
using NLog;
using Welnevel.Ted.Common.Models;
using Welnevel.Ted.Editor.Assets;
using Welnevel.Ted.Editor.Exceptions;
using Welnevel.Ted.Editor.Helpers;
using Welnevel.Ted.Editor.Properties;
using Welnevel.Ted.Editor.Widgets;
using Welnevel.Ted.Model.Enums;

#pragma warning disable 66

namespace Welnevel.Ted.Editor.Managers.Projects
{
    public class ProjectOpenedEventArgs : EventArgs
    {
        public Int32 ChangesetId { get; private set; }
        public Envelope ProjectExtent { get; private set; }

        public ProjectOpenedEventArgs(Int32 changesetId, Envelope extent)
        {
            ChangesetId = changesetId;
            ProjectExtent = extent;
        }
    }

    public class ProjectOpeningFailureEventArgs : EventArgs
    {
        public String Reason { get; private set; }

        public ProjectOpeningFailureEventArgs(String reason)
        {
            Reason = reason;
        }
    }
}
