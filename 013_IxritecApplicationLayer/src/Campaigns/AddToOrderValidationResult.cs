using Ixritec.ApplicationLayer.Infrastructure;

namespace Ixritec.ApplicationLayer.Campaigns
{
    /// <summary>
    /// Výsledek validace u metody AddToOrderAsync.
    /// </summary>
    public class AddToOrderValidationResult
    {
        /// <summary>
        /// Both fields are set once in the constructor and never change afterwards.
        /// </summary>
        private readonly ValidationResultType _type;
        private readonly AddToOrderValidationFailure _validationFailure;

        /// <summary>
        /// Only code in the same assembly creates results; the failure value is meant to matter
        /// only when the type is not OK.
        /// </summary>
        internal AddToOrderValidationResult(ValidationResultType type, AddToOrderValidationFailure validationFailure)
        {
            _type = type;
            _validationFailure = validationFailure;
        }

        /// <summary>
        /// Typ výsledku.
        /// </summary>
        public ValidationResultType Type
        {
            get { return _type; }
        }

        /// <summary>
        /// Identifikace problému v případě, kdy výsledek není OK.
        /// </summary>
        public AddToOrderValidationFailure Identification
        {
            get { return _validationFailure; }
        }
    }
}
