/*
 * Translates a business-layer compensated-item validation failure into the application-layer
 * failure value, using a fixed static lookup table. Any business-layer value with no entry in the
 * table is rejected with an exception rather than given a default.
 */
using System.Collections.Generic;
using System.IO;

namespace Ixritec.ApplicationLayer.Documents.Compensations
{
    internal class CompensatedItemValidationFailureConverter
    {
        /// <summary>
        /// Each of the four business-layer values maps to one application value.
        /// TakenProductIsInDifferentThanMinimalUom becomes
        /// TakenProductIsInDifferentThanMinimumUnit, and the other three keep their names. A new
        /// business-layer value needs an entry here, or Convert throws for it.
        /// </summary>
        private static readonly
            Dictionary<Ixritec.BusinessLayer.Documents.Compensations.CompensatedItemValidationFailure,
                CompensatedItemValidationFailure> Items =
                new Dictionary<BusinessLayer.Documents.Compensations.CompensatedItemValidationFailure,
                    CompensatedItemValidationFailure>
                {
                    {
                        BusinessLayer.Documents.Compensations.CompensatedItemValidationFailure
                            .TakenProductIsInDifferentThanMinimalUom,
                        CompensatedItemValidationFailure.TakenProductIsInDifferentThanMinimumUnit
                    },
                    {
                        BusinessLayer.Documents.Compensations.CompensatedItemValidationFailure.BatchNumbersAreNotSpecified,
                        CompensatedItemValidationFailure.BatchNumbersAreNotSpecified
                    },
                    {
                        BusinessLayer.Documents.Compensations.CompensatedItemValidationFailure.CustomValidation,
                        CompensatedItemValidationFailure.CustomValidation
                    },
                    {
                        BusinessLayer.Documents.Compensations.CompensatedItemValidationFailure
                            .BestBeforeDatesAreNotSpecified,
                        CompensatedItemValidationFailure.BestBeforeDatesAreNotSpecified
                    }
                };

        internal static CompensatedItemValidationFailure Convert(
            BusinessLayer.Documents.Compensations.CompensatedItemValidationFailure blCompensatedItemValidationFailure)
        {
            // The key is checked first so that an unmapped value raises InvalidDataException
            // naming that value, instead of the KeyNotFoundException the indexer would throw.
            if (!Items.ContainsKey(blCompensatedItemValidationFailure))
            {
                throw new InvalidDataException($"Not supported CompensatedItemValidationFailure {blCompensatedItemValidationFailure}");
            }

            return Items[blCompensatedItemValidationFailure];
        }
    }
}
