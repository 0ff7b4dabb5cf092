/*
 * Gathers the validation results that did not pass for a form answer; entries are appended inside
 * the assembly, and callers read them and an overall verdict.
 */
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.BusinessLayer.Forms
{
    public class FormAnswerValidation
    {
        private readonly List<FormAnswerValidationResult> _failedValidations;

        internal FormAnswerValidation()
        {
            _failedValidations = new List<FormAnswerValidationResult>();
        }

        /// <summary>
        /// True when no recorded result has type Error, so an empty list, or one holding only
        /// non-error entries, still passes.
        /// </summary>
        public bool Result
        {
            get
            {
                return FailedValidations.All(x => x.Type != ValidationResultType.Error);
            }
        }

        public IEnumerable<FormAnswerValidationResult> FailedValidations
        {
            get
            {
                return _failedValidations;
            }
        }

        internal void AddFailedValidation(FormAnswerValidationResult validationResult)
        {
            _failedValidations.Add(validationResult);
        }
    }
}
