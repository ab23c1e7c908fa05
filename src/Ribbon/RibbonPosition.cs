/*
 * Identifies a group slot in the ribbon by tab, name, caption and order, with a set of predefined
 * positions as static fields. The constructor is private, so positions come only from those fields
 * or from default(RibbonPosition). Each stored name is the tab name followed by the group name, so
 * a group name only has to be unique within its tab. Equality compares tab and name and ignores
 * caption and order, and the hash is taken from the ToString text, which is built from the same
 * two values.
 */
using System;
using Welnevel.Ted.Editor.Assets;

namespace Welnevel.Ted.Editor.Ribbon
{
  public struct RibbonPosition : IEquatable<RibbonPosition>
  {
    public readonly string Name;
    public readonly string Caption;
    public readonly int Order;
    public readonly RibbonTabPosition TabPosition;

    public static RibbonPosition MainTools =
        new RibbonPosition(RibbonTabPosition.HomeTab, "MainToolsGroup", string.Empty, 0);

    public static RibbonPosition MapControling =
        new RibbonPosition(RibbonTabPosition.HomeTab, "ControlGroup", Messages.Map, 1);

    public static RibbonPosition Changesets =
        new RibbonPosition(RibbonTabPosition.HomeTab, "ChangesetsGroup", Messages.Changesets, 2);

    public static RibbonPosition ManageTools =
        new RibbonPosition(RibbonTabPosition.EditTab, "ManageToolsGroup", Messages.EditationManagement, 0);

    public static RibbonPosition BasicTools =
        new RibbonPosition(RibbonTabPosition.EditTab, "BasicToolsGroup", Messages.BasicTools, 1);

    public static RibbonPosition ExtendedTools =
      new RibbonPosition(RibbonTabPosition.EditTab, "ExtendedToolsGroup", Messages.ExtendedTools, 2);

    public static RibbonPosition LabelTools =
      new RibbonPosition(RibbonTabPosition.EditTab, "TextToolsGroup", Messages.TextTools, 3);

    public static RibbonPosition DetailedPoints =
      new RibbonPosition(RibbonTabPosition.EditTab, "DetailedPointsGroup", Messages.DetailedPoints, 4);

    public static RibbonPosition Panorama =
      new RibbonPosition(RibbonTabPosition.EditTab, "PanoramaGroup", Messages.Panorama, 5);

    public static RibbonPosition SelectionEditationManagement =
        new RibbonPosition(RibbonTabPosition.SelectionTab, "ManageEditationSelectionGroup", Messages.EditationManagement, 0);

    public static RibbonPosition Selection =
        new RibbonPosition(RibbonTabPosition.SelectionTab, "SelectionGroup", Messages.FeatureSelection, 10);

    public static RibbonPosition MassOperations =
        new RibbonPosition(RibbonTabPosition.SelectionTab, "MassOperationsGroup", Messages.MassOperations, 20);

    public static RibbonPosition Search =
        new RibbonPosition(RibbonTabPosition.SelectionTab, "SearchGroup", Messages.Search, 30);

    public static RibbonPosition ValidationResults =
        new RibbonPosition(RibbonTabPosition.ValidationTab, "ValidationResultsGroup", Messages.Results, 0);

    public static RibbonPosition LocalValidations =
     new RibbonPosition(RibbonTabPosition.ValidationTab, "LocalValidationsGroup", Messages.LocalValidations, 10);

    public static RibbonPosition Import =
        new RibbonPosition(RibbonTabPosition.ImportTab, "ImportGroup", Messages.Import, 0);

    public static RibbonPosition Other =
        new RibbonPosition(RibbonTabPosition.OtherTab, "OtherGroup", Messages.Other, 0);

    private RibbonPosition(RibbonTabPosition tabPosition, string name, string caption, int order)
    {
      TabPosition = tabPosition;
      // For example, HomeTab with MainToolsGroup gives the name HomeTabMainToolsGroup.
      Name = tabPosition.Name + name;
      Caption = caption;
      Order = order;
    }

    public bool Equals(RibbonPosition other)
    {
      // Tabs match by their name alone, so two positions with the same tab and full name are equal
      // even when their captions or orders differ.
      return Equals(other.TabPosition, TabPosition) && Equals(other.Name, Name);
    }

    public override bool Equals(object obj)
    {
      if (obj == null)
        return false;

      // Only a boxed RibbonPosition is compared; any other type returns false.
      if (obj.GetType() != typeof(RibbonPosition))
        return false;

      return Equals((RibbonPosition)obj);
    }

    public static bool operator ==(RibbonPosition left, RibbonPosition right)
    {
      return left.Equals(right);
    }

    public static bool operator !=(RibbonPosition left, RibbonPosition right)
    {
      return !left.Equals(right);
    }

    public override string ToString()
    {
      // For MainTools this gives HomeTab/HomeTabMainToolsGroup, because the tab prints as its
      // name.
      return TabPosition + "/" + Name;
    }

    public override int GetHashCode()
    {
      // The hash is built from the same tab and name that decide equality, so equal positions
      // always hash alike.
      return ToString().GetHashCode();
    }
  }
}
