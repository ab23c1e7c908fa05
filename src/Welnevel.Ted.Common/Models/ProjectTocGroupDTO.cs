/*
 * A table-of-contents group that holds its child groups and layers in Items, with two optional
 * ids.
 */
using System.Collections.Generic;

namespace Welnevel.Ted.Common.Models
{
    public class ProjectTocGroupDTO : ProjectTocItemDTO
    {
        public IEnumerable<ProjectTocItemDTO> Items { get; set; }

        public int? FeatureTypeCategoryId { get; set; }

        public int? FeatureTypeGroupId { get; set; }
    }
}
