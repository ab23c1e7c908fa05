/*
 * Immutable payload carrying either server validation results or local error infos, never both.
 * The constructor is chosen by the argument's type, and the list that is not passed stays null.
 */
using System;
using System.Collections.Generic;
using Welnevel.Ted.Editor.Widgets.Tools.LocalValidations;
using Welnevel.Ted.Common.Models;

namespace Welnevel.Ted.Editor.MessengerMessages
{
    public class SelectValidationErrorMessage
    {
        public readonly IList<ValidationResultDTO> ValidationResults;
        public readonly IList<LocalErrorInfo> LocalErrorInfos;

        /// <summary>
        /// A null list throws ArgumentNullException, so the one populated field is never null;
        /// readers can test which field is non-null.
        /// </summary>
        public SelectValidationErrorMessage(IList<ValidationResultDTO> validationResults)
        {
            if (validationResults == null)
            {
                throw new ArgumentNullException("validationResults");
            }

            ValidationResults = validationResults;
        }

        public SelectValidationErrorMessage(IList<LocalErrorInfo> localErrors)
        {
            if (localErrors == null)
            {
                throw new ArgumentNullException("localErrors");
            }

            LocalErrorInfos = localErrors;
        }
    }
}
