/*
 * Holds one validation rule that a form question can use: its message, its result type and its
 * validation function text.
 */
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.BusinessLayer.Forms
{
    internal class FormQuestionAvailableValidation
    {
        private const string ErrorType = "Error";
        private const string WarningType = "Warning";

        internal FormQuestionAvailableValidation(string validationMessage, string type, string validationFunction)
        {
            ValidationMessage = validationMessage;

            // Only the exact strings "Error" and "Warning" are mapped. Any other value, including
            // null, leaves Type at the enum's default.
            if (type == ErrorType)
            {
                Type = ValidationResultType.Error;
            }
            else if (type == WarningType)
            {
                Type = ValidationResultType.Warning;
            }

            ValidationFunction = validationFunction;
        }

        internal string ValidationMessage { get; private set; }

        internal ValidationResultType Type { get; private set; }

        internal string ValidationFunction { get; private set; }
    }
}
