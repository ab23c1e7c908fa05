namespace Welnevel.Ted.Editor.Managers.Projects
{
    /// <summary>
    /// Anchor of a label's text at its point, stored as an integer feature attribute. The codes
    /// run 0..14; the margin codes between the named ones (3-5, 9-11) have no name here.
    /// </summary>
    public enum TextJustification
    {
        LeftTop = 0,
        LeftCenter = 1,
        LeftBottom = 2,
        CenterTop = 6,
        CenterCenter = 7,
        CenterBottom = 8,
        RightTop = 12,
        RightCenter = 13,
        RightBottom = 14
    }
}
