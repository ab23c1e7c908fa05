namespace Welnevel.Ted.Common.Models
{
    /// <summary>
    /// An entry of the project's table of contents: a group or a layer.
    /// </summary>
    public abstract class ProjectTocItemDTO
    {
        public int Id { get; set; }

        public string Name { get; set; }
    }
}
