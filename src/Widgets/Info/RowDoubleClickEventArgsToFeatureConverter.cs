/*
 * Turns a tree-list row double-click into the feature of the clicked row, for use as a command
 * parameter. Only a left-button double-click inside a row cell of a FeatureInfo row gives a value;
 * anything else gives null. The casts assume a TreeListView sender and RowDoubleClickEventArgs,
 * and they throw for anything else.
 */
using System;
using System.Windows.Input;
using DevExpress.Mvvm.UI;
using DevExpress.Xpf.Core.ConditionalFormatting;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.TreeList;
using ESRI.ArcGIS.Client;
using ESRI.ArcGIS.Client.Geometry;
using Welnevel.Ted.Editor.Helpers;
using Welnevel.Ted.Editor.Settings;
using Welnevel.Ted.Editor.Managers.Projects;

namespace Welnevel.Ted.Editor.Widgets.Info
{
    internal class RowDoubleClickEventArgsToFeatureConverter : IEventArgsConverter
    {
        public object Convert(object sender, object args)
        {
            var treeList = (TreeListView) sender;
            var controler = treeList.DataControl;
            var arg = (RowDoubleClickEventArgs) args;

            if (((TreeListViewHitInfo) arg.HitInfo).InRowCell && arg.ChangedButton == MouseButton.Left)
            {
                var feature = controler.GetRow(arg.HitInfo.RowHandle) as FeatureInfo;

                if (feature == null)
                {
                    return null;
                }                

                return feature.Feature;
            }

            return null;
        }
    }
}
