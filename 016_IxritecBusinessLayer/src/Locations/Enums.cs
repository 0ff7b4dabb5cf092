/*
 * Location question kinds, whose explicit values run 0 to 2, and the two reasons location
 * validation can fail.
 */
using System;

namespace Ixritec.BusinessLayer.Locations
{
    public enum LocationQuestionType // Ensure matches LocationQuestionCore.LocationQuestionCoreType
    {
        Decimal = 0,
        OneFromMany = 1,
        Numeric = 2
    }

    public enum LocationValidationFailure
    {
        LocationSetupIsIncomplete,
        MandatoryQuestionHasNoAnswer
    }
}
