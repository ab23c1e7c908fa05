using Welnevel.Ted.Model.Enums;

namespace Welnevel.Ted.Common.Models
{
    /// <summary>
    /// A data source of the project, named by the table of contents through its Id.
    /// </summary>
    public abstract class ProjectLayerDTO
    {
        public int Id { get; set; }

        public GeometryTypeEnum GeometryType { get; set; }

        public string Description { get; set; }
    }
}
