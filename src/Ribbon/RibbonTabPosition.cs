/*
 * Identifies a ribbon tab by name, upper-cased caption and order, with the available tabs as
 * static fields and no public constructor. Equality and the hash depend on the name alone.
 * ToString returns that name, which RibbonPosition places in front of its group names.
 */
using System;
using Welnevel.Ted.Editor.Assets;

namespace Welnevel.Ted.Editor.Ribbon
{
  public struct RibbonTabPosition : IEquatable<RibbonTabPosition>
  {
    public readonly string Name;
    public readonly string Caption;
    public readonly int Order;

    public static RibbonTabPosition HomeTab =
        new RibbonTabPosition("HomeTab", Messages.RibbonTab_Home.ToUpper(), 0);

    public static RibbonTabPosition EditTab =
        new RibbonTabPosition("EditTab", Messages.RibbonTab_Editing.ToUpper(), 1);

    public static RibbonTabPosition SelectionTab =
        new RibbonTabPosition("SelectionTab", Messages.RibbonTab_Selection.ToUpper(), 2);

    public static RibbonTabPosition ValidationTab =
        new RibbonTabPosition("ValidationTab", Messages.RibbonTab_Validation.ToUpper(), 3);

    public static RibbonTabPosition ImportTab =
       new RibbonTabPosition("ImportTab", Messages.RibbonTab_Import.ToUpper(), 4);

    public static RibbonTabPosition OtherTab =
        new RibbonTabPosition("OtherTab", "OSTATNÍ", 2);


    private RibbonTabPosition(string name, string caption, int order)
    {
      Name = name;
      Caption = caption;
      Order = order;
    }
    
    public bool Equals(RibbonTabPosition other)
    {
      return Equals(other.Name, Name);
    }

    public override bool Equals(object obj)
    {
      if (obj == null)
        return false;

      if (obj.GetType() != typeof(RibbonTabPosition))
        return false;

      return Equals((RibbonTabPosition)obj);
    }

    public static bool operator ==(RibbonTabPosition left, RibbonTabPosition right)
    {
      return left.Equals(right);
    }

    public static bool operator !=(RibbonTabPosition left, RibbonTabPosition right)
    {
      return !left.Equals(right);
    }

    public override string ToString()
    {
      return Name;
    }

    public override int GetHashCode()
    {
      // A default instance has a null name; it hashes to zero and equals only another instance
      // whose name is null.
      return Name?.GetHashCode() ?? 0;
    }
  }
}
