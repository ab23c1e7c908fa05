/*
 * Group item captioned by an error type; the caption is stored in ErrorType and passed to the base
 * with null as the second argument.
 */
namespace Welnevel.Ted.Editor.Widgets.Validations
{
  public class ValidationErrorTypeModel : ValidationErrorGroupItemModel
  {
    public string ErrorType { get; private set; }

    public ValidationErrorTypeModel(string errorTypeCaption)
      : base(errorTypeCaption, null)
    {
      ErrorType = errorTypeCaption;
    }
  }
}
