namespace Welnevel.Ted.Model.Enums
{
    /// <summary>
    /// Geometry kind of a layer. Feature layers report Point, MultiPoint, Line, Fill, Text or
    /// CartographyLabels; the other names are the same kinds as callers name them, so they share
    /// those values.
    /// </summary>
    public enum GeometryTypeEnum
    {
        Unknown = 0,

        Point = 1,
        VyznamnyBod = Point,

        /// <summary>
        /// A text layer is created only for Text or PointText and must be a point or multipoint
        /// layer, so text is the multipoint kind.
        /// </summary>
        MultiPoint = 2,
        Text = MultiPoint,
        PointText = MultiPoint,
        TextovyBod = MultiPoint,
        Primtext = MultiPoint,

        Line = 3,
        Polyline = Line,
        DiskretniBod = Line,

        Fill = 4,
        Polygon = Fill,
        HranicniBod = Fill,

        CartographyLabels = 5,
        Lintext = CartographyLabels,
        TablaHead = CartographyLabels,

        OOBCircle = 6
    }
}
