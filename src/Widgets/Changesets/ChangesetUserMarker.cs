namespace Welnevel.Ted.Editor.Widgets.Changesets
{
    /// <summary>
    /// Enumeration of all available changeset markers.
    /// </summary>
    /// <remarks>The order of the enumeration is influences by historical reasons and does not determine the order of the markers in ui controls.</remarks>
    public enum ChangesetUserMarker
    {
        /// <summary>
        /// Stored values stay fixed; the order here does not set the order shown in the UI.
        /// </summary>
        Marker1 = 0,
        Marker2 = 1,
        Marker3 = 2,
        Marker4 = 3,
        Marker5 = 4,
        Marker6 = 5,
    }
}
