using System.Collections.Generic;
using System.Linq;
using Ixritec.ApplicationLayer.Infrastructure;

namespace Ixritec.ApplicationLayer.Activities
{
    /// <summary>
    /// Vysledok QS validácie.
    /// </summary>
    public class QuickStartActivityValidation
    {
        /// <summary>
        /// The list is held as given, not copied, so later changes to it also change Result.
        /// </summary>
        internal QuickStartActivityValidation(
            List<QuickStartActivityValidationResult> failedValidations,
            CustomerActivity duplicatedActivity)
        {
            FailedValidations = failedValidations;
            DuplicatedActivity = duplicatedActivity;
        }

        /// <summary>
        /// Ak je  nastavena na true je validacia úspešná. Ak je false, doslo k nejakemu zakazanemu javu napr. subor je open a existuje.
        /// </summary>
        public bool Result
        {
            // Only Error failures make the validation fail; an empty list yields true, and
            // other result types are kept only for display.
            get { return FailedValidations.All(x => x.Type != ValidationResultType.Error); }
        }

        public List<QuickStartActivityValidationResult> FailedValidations { get; }

        public CustomerActivity DuplicatedActivity { get; }
    }
}
