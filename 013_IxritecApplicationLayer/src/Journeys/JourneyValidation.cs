/*
 * Holds the outcome of validating a journey: a set of individual results, each pairing a result
 * type with a failure identification, and an overall pass flag derived from them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.ApplicationLayer.Infrastructure;

namespace Ixritec.ApplicationLayer.Journeys
{
    public class JourneyValidation
    {
        readonly IEnumerable<JourneyValidationResult> _failedValidations;

        internal JourneyValidation(IEnumerable<JourneyValidationResult> failedValidations)
        {
            _failedValidations = failedValidations;
        }

        /// <summary>
        /// Passes unless at least one entry has type Error, so an empty set passes, and the
        /// sequence is enumerated again on every read.
        /// </summary>
        public Boolean Result => _failedValidations.All(x => x.Type != ValidationResultType.Error);

        public IEnumerable<JourneyValidationResult> FailedValidations => _failedValidations;
    }

    public class JourneyValidationResult
    {
        readonly ValidationResultType _type;
        readonly JourneyValidationFailure _journeyValidationFailure;

        internal JourneyValidationResult(ValidationResultType type, JourneyValidationFailure journeyValidationFailure)
        {
            _type = type;
            _journeyValidationFailure = journeyValidationFailure;
        }

        public ValidationResultType Type => _type;

        public JourneyValidationFailure Identification => _journeyValidationFailure;
    }
}
