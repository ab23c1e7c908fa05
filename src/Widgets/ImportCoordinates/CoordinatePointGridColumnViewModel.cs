namespace Welnevel.Ted.Editor.Widgets.ImportCoordinates
{
    /// <summary>
    /// VM sloupce náhledového gridu se zadanými body.
    /// </summary>
    public class CoordinatePointGridColumnViewModel
    {
        /// <summary>
        /// Název pole, na které je sloupec navázán.
        /// </summary>
        public string FieldName { get; private set; }

        /// <summary>
        /// Záhlaví sloupce.
        /// </summary>
        public string Header { get; private set; }

        /// <summary>
        /// Příznak, že je sloupec editovatelný.
        /// </summary>
        public bool IsEditable { get; private set; }

        /// <summary>
        /// Pořadí sloupce v gridu.
        /// </summary>
        public int VisibleIndex { get; set; }

        /// <summary>
        /// Konstruktor.
        /// </summary>
        /// <param name="fieldName">Název pole.</param>
        /// <param name="header">Záhlaví sloupce.</param>
        /// <param name="isEditable">Příznak editovatelnosti.</param>
        public CoordinatePointGridColumnViewModel(string fieldName, string header, bool isEditable)
        {
            // Values are fixed after construction; only VisibleIndex can change.
            FieldName = fieldName;
            Header = header;
            IsEditable = isEditable;
        }
    }
}
