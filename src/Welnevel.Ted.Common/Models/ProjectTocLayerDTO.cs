namespace Welnevel.Ted.Common.Models
{
    /// <summary>
    /// A table-of-contents entry showing the project layer whose Id is LayerId.
    /// </summary>
    public class ProjectTocLayerDTO : ProjectTocItemDTO
    {
        public int LayerId { get; set; }

        public bool IsVisible { get; set; }

        public double Opacity { get; set; }

        /// <summary>
        /// Scale limits; zero means no limit.
        /// </summary>
        public double MinScale { get; set; }

        public double MaxScale { get; set; }

        /// <summary>
        /// The feature type the layer shows; zero means every feature of the feature class.
        /// </summary>
        public int FeatureTypeCode { get; set; }

        public int? FeatureTypeId { get; set; }

        public bool IsPolygonizeInput { get; set; }
    }
}
