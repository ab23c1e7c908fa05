/*
 * Names the glyphs of WelnevelIconFont by their character codes, a consecutive run starting at
 * 0xE000. FontIcon's implicit conversion casts a member to char and draws it with that font, so a
 * member's value decides which glyph appears.
 */
namespace WELNEVEL.Commons.FontIcons.WelnevelIconFont
{
    /// <summary>
    /// Glyphs of the maker's icon font, numbered in order in the Unicode private use area.
    /// </summary>
    public enum WelnevelFontIcon
    {
        AddFeature = 0xE000,
        AddVertex = 0xE001,
        Arc = 0xE002,
        ChangeDirection = 0xE003,
        CheckHeights = 0xE004,
        ClearSelection = 0xE005,
        DeleteFeature = 0xE006,
        DeleteVertex = 0xE007,
        EmptySet = 0xE008,
        EyeTimes = 0xE009,
        EyeTimesSlash = 0xE00A,
        FontMinus = 0xE00B,
        FontMove = 0xE00C,
        FontPlus = 0xE00D,
        FontRotate = 0xE00E,
        FontTable = 0xE00F,
        Intersection = 0xE010,
        InvertSelection = 0xE011,
        Layers = 0xE012,
        Magnet = 0xE013,
        MassEdit = 0xE014,
        MoveVertex = 0xE015,
        Parallel = 0xE016,
        Rotate = 0xE017,
        Ruler = 0xE018,
        SelectByPolygon = 0xE019,
        SelectByRectangle = 0xE01A,
        SelectionArrow = 0xE01B,
        SelectionArrowBottom = 0xE01C,
        SelectionByProperties = 0xE01D,
        Split2 = 0xE01E,
        TrimExtend = 0xE01F,
        TrimToIntersection = 0xE020,
        /// <summary>
        /// Each value has to fit in a char for that cast. Changing an existing value moves every
        /// use of that member to another glyph.
        /// </summary>
        ZoomToSelection = 0xE021
    }
}
