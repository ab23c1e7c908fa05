using Newtonsoft.Json;

namespace Welnevel.Ted.Common.Models
{
    /// <summary>
    /// A feature class in one of the changeset's map packages.
    /// </summary>
    public class ProjectLayerMpkDTO : ProjectLayerDTO
    {
        /// <summary>
        /// The package file in the changeset's checkout folder.
        /// </summary>
        public string FileName { get; set; }

        public string FeatureClassName { get; set; }

        public bool IsEditable { get; set; }

        public string Uid { get; set; }

        /// <summary>
        /// The local feature service started for the package; set at run time, never read or written
        /// as JSON.
        /// </summary>
        [JsonIgnore]
        public object FeatureService { get; set; }
    }
}
