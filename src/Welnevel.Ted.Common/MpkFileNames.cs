namespace Welnevel.Ted.Common
{
    /// <summary>
    /// File names of the map packages a changeset can hold.
    /// </summary>
    public static class MpkFileNames
    {
        /// <summary>
        /// The package of the referential tables; it may hold an empty table.
        /// </summary>
        public const string Referentials = "referentials.mpk";
    }
}
