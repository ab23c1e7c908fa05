using System;
using System.Linq.Expressions;
using DevExpress.Mvvm;
using DevExpress.Mvvm.UI;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.TreeList;
using Welnevel.Ted.Editor.Helpers;
using Welnevel.Ted.Editor.Managers.Projects;
using Welnevel.Ted.Model.Enums;

#pragma warning disable 618

namespace Welnevel.Ted.Editor.Widgets.TOC
{
    internal partial class TreeListNodeAllowEventArgsToTocLayerConverter : IEventArgsConverter
    {
        /// <summary>
        /// Decides where dragged nodes may land. Content-section layers follow custom rules, and
        /// everything else gets the grid's usual rules.
        /// </summary>
        public object Convert(object sender, object args)
        {
            // we need to mimic the standard behavior that we remove (cf. http://goo.gl/Rtbsg) because our standard behavior on drag'n'drop
            // is mixed with additional custom migration code
            var eventArgs = (AllowNodeDragDropEventArgs)args;

            TreeListView listView = (TreeListView)sender;
            TreeListControl treeListControl = listView.TreeListControl;

            bool allowCustomDrop = false;
            if (eventArgs.NodeDragDropType == NodeDragDropType.Move)
            {
                TocLayerViewModel source = null; // drag'n'drop only possible for content items (not for services)
                // The first dragged node that is a layer decides the rules for the whole drag.
                foreach (TreeListNode node in treeListControl.View.DragNodes)
                {
                    var nodeObject = CollectionHelper.CastSafe<TocLayerViewModel>(node.Content);
                    if (nodeObject != null)
                    {
                        source = nodeObject;
                        break;
                    }
                }

                if (source != null && source.Section == TocSectionTypeEnum.Content) 
                {
                    // default is NodesAllowedDropType.Between
                    // - exception: drop *on* node is allowed for TYPICAL layers
                    // - exception: drop *on* node is allowed for motorway str -| -|-| layers into intersecting group and vice versa


                    bool allowedDropTypeVerified = false;
                    if (eventArgs.IsCopy == false)
                    {
                        // only restict position where item shall be dropped - NOT in case of COPY because this is done without restrictions by our client handler
                        TreeListNode dropTarget = treeListControl.View.DragDropState.DropNodeInfo.TreeListNode;
                        // Only a drop onto a node is restricted. Drops before or after a node keep
                        // the default Between.
                        if (dropTarget != null && treeListControl.View.DragDropState.DropNodeInfo.NodeDragDropPosition != NodeDragDropPosition.Before
                            && treeListControl.View.DragDropState.DropNodeInfo.NodeDragDropPosition != NodeDragDropPosition.After)
                        {
                            var destination = dropTarget.Content as TocLayerViewModel;
                            if (destination != null)
                            {
                                // target is a layer/accumulation/service acces rule group
                                if (destination is TocGroupViewModel)
                                {
                                    // target with drop *into* (not with Between/After/Before drop position)

                                    if (source.IsTypicalLayer)
                                    {
                                        // into any kind of group
                                        eventArgs.AllowedDrop = NodesAllowedDropType.DefaultOrOnNode;
                                        allowedDropTypeVerified = true;
                                    }
                                    else if (source.IsStrLayer)
                                    {
                                        // motorway str -| -|-| into intersecting group ...
                                        bool allowed = destination is TocIntersectingGroupViewModel;
                                        if (!allowed)
                                        {
                                            eventArgs.AllowNodeDrop = false;
                                            allowedDropTypeVerified = true;
                                        }
                                        else
                                        {
                                            eventArgs.AllowedDrop = NodesAllowedDropType.DefaultOrOnNode;
                                            allowedDropTypeVerified = true;
                                        }
                                    }
                                }
                                else if (source.IsStrLayer && destination.IsStrLayer)
                                {
                                    // motorway str -| -|-| under/overpasses can be combined with each other
                                    eventArgs.AllowedDrop = NodesAllowedDropType.DefaultOrOnNode;
                                    allowedDropTypeVerified = true;
                                }
                            }

                            // move cancelled because target not allowed due to source = motorway str -| -|-| and target = no intersecting group
                            if (allowedDropTypeVerified == false && source.IsStrLayer)
                            {
                                eventArgs.AllowNodeDrop = false;
                                allowedDropTypeVerified = true;
                            }
                        }
                    }

                    // default, other between remaining cases
                    if (allowedDropTypeVerified == false)
                    {
                        eventArgs.AllowedDrop = NodesAllowedDropType.Between;
                    }

                    allowCustomDrop = true;
                }
            }

            if (allowCustomDrop == false)
            {
                // restore standard behavior of DXGrid library
                bool newAllowNodeDrop = eventArgs.NodeDragDropType != NodeDragDropType.Copy && listView.AllowNodeDragDrop;
                eventArgs.AllowNodeDrop = newAllowNodeDrop;
                if (eventArgs.AllowNodeDrop)
                {
                    eventArgs.AllowedDrop = this.AllowNodeDrop(eventArgs.ParentNodeDropTarget);
                }
                else
                {
                    eventArgs.AllowedDrop = eventArgs.AllowNodeDrop ? NodesAllowedDropType.Between : NodesAllowedDropType.None;
                }
            }

            return null;
        }
    }
}
