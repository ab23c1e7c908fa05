using Welnevel.Ted.Model.Enums;

namespace Welnevel.Ted.Common.Models
{
    /// <summary>
    /// A layer served by a map service at Url, with optional credentials.
    /// </summary>
    public class ProjectLayerMapServiceDTO : ProjectLayerDTO
    {
        public string Url { get; set; }

        public MapServiceTypeEnum MapServiceType { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }
    }
}
