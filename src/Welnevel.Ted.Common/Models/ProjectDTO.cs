using System.Collections.Generic;

namespace Welnevel.Ted.Common.Models
{
    /// <summary>
    /// The changeset's project.json: extent, edit area, layers, table of contents and configuration.
    /// </summary>
    public class ProjectDTO
    {
        public int ChangesetId { get; set; }

        public double XMin { get; set; }

        public double YMin { get; set; }

        public double XMax { get; set; }

        public double YMax { get; set; }

        /// <summary>
        /// The edit-area polygon as ArcGIS JSON.
        /// </summary>
        public string EditAreaJson { get; set; }

        public IDictionary<string, string> Config { get; set; }

        public IEnumerable<ProjectLayerDTO> Layers { get; set; }

        /// <summary>
        /// The root group of the table of contents.
        /// </summary>
        public ProjectTocGroupDTO Toc { get; set; }
    }
}
