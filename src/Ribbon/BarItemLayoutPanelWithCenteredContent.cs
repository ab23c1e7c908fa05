using System.Windows;
using DevExpress.Xpf.Bars;

namespace Welnevel.Ted.Editor.Ribbon
{
  /// <summary>
  /// Created to solve issue with alligning stacks of controls in ribbon/ribbon page group.
  /// https://www.devexpress.com/Support/Center/Question/Details/T142230
  /// </summary>
  public class BarItemLayoutPanelWithCenteredContent : BarItemLayoutPanel
  {
    /// <summary>
    /// Content is always centered; any other alignment set later is forced back to center.
    /// </summary>
    public BarItemLayoutPanelWithCenteredContent()
    {
      ContentHorizontalAlignment = HorizontalAlignment.Center;
    }

    protected override void OnContentHorizontalAlignmentChanged(HorizontalAlignment oldValue)
    {
      if (ContentHorizontalAlignment == HorizontalAlignment.Center)
      {
        base.OnContentHorizontalAlignmentChanged(oldValue);
      }
      else
      {
        // Setting the value here fires this handler again, which then sees Center and passes it to
        // the base.
        ContentHorizontalAlignment = HorizontalAlignment.Center;
      }
    }
  }
}
