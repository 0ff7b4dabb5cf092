using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.BusinessLayer.Forms
{
    /// <summary>
    /// Predstavuje vysledok validacie odpovede vytvorenej vypÄşňaĹĄovou podÄľa pravidiel zadefinovanĂ˝ch v zdrojovĂ˝ch dĂˇtach dotazu
    /// </summary>
    public class FormQuestionValidation
    {
        internal FormQuestionValidation()
        {
            _failedValidations = new List<FormQuestionValidationResult>();
        }

        /// <summary>
        /// VÂ˝sledok validĂˇcie
        /// </summary>
        public bool Result => FailedValidations.All(x => x.Type == ValidationResultType.Warning);

        /// <summary>
        /// Zoznam zlyhanĂ˝ch odpovede
        /// </summary>
        public IEnumerable<FormQuestionValidationResult> FailedValidations => _failedValidations;

        /// <summary>
        /// Failures are kept in insertion order; duplicates are not filtered out.
        /// </summary>
        internal void AddFailedValidation(FormQuestionValidationResult validationResult)
        {
            _failedValidations.Add(validationResult);
        }

        private readonly List<FormQuestionValidationResult> _failedValidations;
    }
}
