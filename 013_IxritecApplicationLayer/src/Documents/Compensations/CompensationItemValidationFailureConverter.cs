/*
 * Translates business-layer compensation item validation failure values into the application-layer
 * enum members of the same names, using a fixed lookup table.
 */
using System.Collections.Generic;
using System.IO;

namespace Ixritec.ApplicationLayer.Documents.Compensations
{
    internal class CompensationItemValidationFailureConverter
    {
        /// <summary>
        /// Built once when the type is first used. It holds five pairs, each mapping a
        /// business-layer value to the application-layer member with the same name; a
        /// business-layer value not listed here has no entry, and Convert rejects it.
        /// </summary>
        private static readonly Dictionary<BusinessLayer.Documents.Compensations.CompensationItemValidationFailure, CompensationItemValidationFailure> Items =
            new Dictionary<BusinessLayer.Documents.Compensations.CompensationItemValidationFailure, CompensationItemValidationFailure>
            {
                {
                    BusinessLayer.Documents.Compensations.CompensationItemValidationFailure
                                  .QuantityIsGreaterThanAvailableQuantityInWarehouse,
                    CompensationItemValidationFailure.QuantityIsGreaterThanAvailableQuantityInWarehouse
                },
                {
                    BusinessLayer.Documents.Compensations.CompensationItemValidationFailure
                                  .BatchNumbersAreNotSpecified,
                    CompensationItemValidationFailure.BatchNumbersAreNotSpecified
                },
                {
                    BusinessLayer.Documents.Compensations.CompensationItemValidationFailure.BestBeforeDatesAreNotSpecified,
                    CompensationItemValidationFailure.BestBeforeDatesAreNotSpecified
                },
                {
                    BusinessLayer.Documents.Compensations.CompensationItemValidationFailure.CustomValidation,
                    CompensationItemValidationFailure.CustomValidation
                },
                {
                    BusinessLayer.Documents.Compensations.CompensationItemValidationFailure
                                  .GivenProductIsInDifferentThanDefaultUnit,
                    CompensationItemValidationFailure.GivenProductIsInDifferentThanDefaultUnit
                }
            };

        internal static CompensationItemValidationFailure Convert(BusinessLayer.Documents.Compensations.CompensationItemValidationFailure blCompensationItemValidationFailure)
        {
            // An unmapped value raises InvalidDataException with the value in its message, instead
            // of letting the dictionary indexer throw KeyNotFoundException.
            if (!Items.ContainsKey(blCompensationItemValidationFailure))
            {
                throw new InvalidDataException($"Not supported {nameof(CompensationItemValidationFailure)} {blCompensationItemValidationFailure}");
            }

            return Items[blCompensationItemValidationFailure];
        }
    };
}
