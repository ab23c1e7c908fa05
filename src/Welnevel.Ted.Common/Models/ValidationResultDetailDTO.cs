namespace Welnevel.Ted.Common.Models
{
    /// <summary>
    /// A point where a validation error lies.
    /// </summary>
    public class ValidationResultDetailDTO
    {
        public double X { get; set; }

        public double Y { get; set; }
    }
}
