/*
 * Turns a grid double-click into the TocLayerViewModel of the clicked row, for use as a command
 * parameter. It returns the layer only for a left-button double-click inside a cell of the Name or
 * FeatureTypeCode column, and null otherwise.
 */
using System;
using DevExpress.Mvvm;
using DevExpress.Mvvm.UI;
using DevExpress.Xpf.Grid;
using Welnevel.Ted.Editor.Managers.Projects;
using DevExpress.Xpf.Grid.TreeList;

#pragma warning disable 618

namespace Welnevel.Ted.Editor.Widgets.TOC
{
    internal class RowDoubleClickEventArgsToTocLayerConverter : IEventArgsConverter
    {
        public object Convert(object sender, object args)
        {
            DataControlBase grid = ((TreeListView)sender).DataControl;

            var rowDoubleClickEventArgs = (RowDoubleClickEventArgs)args;
            var hitInfo = (TreeListViewHitInfo)rowDoubleClickEventArgs.HitInfo;
            // Clicks outside a row cell and double-clicks with other buttons give null.
            if (!hitInfo.InRowCell || rowDoubleClickEventArgs.ChangedButton != System.Windows.Input.MouseButton.Left)
            {
                return null;
            }

            // Null when the row is not a TocLayerViewModel; the property name lookups below only
            // read the expressions, so they still work and null is returned.
            var tocLayer = grid.GetRow(rowDoubleClickEventArgs.HitInfo.RowHandle) as TocLayerViewModel;
            if (BindableBase.GetPropertyName(() => tocLayer.Name) == hitInfo.Column.FieldName ||
                BindableBase.GetPropertyName(() => tocLayer.FeatureTypeCode) == hitInfo.Column.FieldName)
            {
                return tocLayer;
            }

            return null;
        }
    }
}
