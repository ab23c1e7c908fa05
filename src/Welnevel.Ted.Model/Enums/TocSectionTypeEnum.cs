namespace Welnevel.Ted.Model.Enums
{
    /// <summary>
    /// Section of the table of contents an entry belongs to.
    /// </summary>
    public enum TocSectionTypeEnum
    {
        Content
    }
}
