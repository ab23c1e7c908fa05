/*
 * Group row for a TOC group: it uses the group behaviour of its base, adds only the TocGroup it
 * came from, and takes the group name as its caption.
 */
using Welnevel.Ted.Editor.Managers.Projects;

namespace Welnevel.Ted.Editor.Widgets.Validations
{
    public class ValidationErrorGroupModel : ValidationErrorGroupItemModel
    {
        public TocGroupViewModel TocGroup { get; private set; }

        public ValidationErrorGroupModel(TocGroupViewModel tocGroup, ValidationErrorGroupItemModel parentGroupItem)
            : base(tocGroup.Name, parentGroupItem)
        {
            TocGroup = tocGroup;
        }
    }
}
