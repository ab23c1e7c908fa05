/*
 * Immutable payload carrying a validation name and its local errors as a read-only list.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Welnevel.Ted.Editor.Widgets.Tools.LocalValidations;

namespace Welnevel.Ted.Editor.MessengerMessages
{
    public class LocalValidationResultMessage
    {
        public readonly string ErrorTypeName;
        public readonly IReadOnlyList<LocalErrorInfo> Errors;

        public LocalValidationResultMessage(string validationName, IList<LocalErrorInfo> errors)
        {
            ErrorTypeName = validationName;
            // A null list becomes an empty one. ReadOnlyCollection wraps the given list rather
            // than copying it, so later changes to that list show through.
            Errors = new ReadOnlyCollection<LocalErrorInfo>(errors ?? new LocalErrorInfo[0]);
        }
    }
}
