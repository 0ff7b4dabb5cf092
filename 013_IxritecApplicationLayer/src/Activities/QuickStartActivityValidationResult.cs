using Ixritec.ApplicationLayer.Infrastructure;

namespace Ixritec.ApplicationLayer.Activities
{
    /// <summary>
    /// Popisuje stav, ktory sa validuje.
    /// </summary>
    public class QuickStartActivityValidationResult
    {
        /// <summary>
        /// Pairs the failed check with its severity; only a Blocking type makes
        /// QuickStartActivityValidation.Result false.
        /// </summary>
        internal QuickStartActivityValidationResult(QuickStartActivityValidationFailure startActivityValidationFailure, ValidationResultType type)
        {
            Identification = startActivityValidationFailure;
            Type = type;
        }

        /// <summary>
        /// Identifikátor aké sa validoval.
        /// </summary>
        public QuickStartActivityValidationFailure Identification { get; }

        /// <summary>
        /// Typ stavu.
        /// </summary>
        public ValidationResultType Type { get; }
    }
}
