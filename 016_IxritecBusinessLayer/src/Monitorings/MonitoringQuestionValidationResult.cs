using System.Collections.Generic;
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.BusinessLayer.Monitorings
{
    /// <summary>
    /// Objekat koji sadrži informacije o jednoj pojedinačnoj validaciji pitanja u monitoringu.
    /// </summary>
    public class MonitoringQuestionValidationResult
    {
        /// <summary>
        /// Created only inside this assembly. The failed partial validations sequence is stored by
        /// reference as given.
        /// </summary>
        internal MonitoringQuestionValidationResult(
            ValidationResultType type,
            MonitoringQuestionValidationFailure identification,
            string validationText,
            IEnumerable<MonitoringQuestionPartialValidation> failedPartialValidations)
        {
            Type = type;
            Identification = identification;
            ValidationText = validationText;
            FailedPartialValidations = failedPartialValidations;
        }

        /// <summary>
        /// Tip neuspele validacije - error/warning.
        /// </summary>
        public ValidationResultType Type { get; internal set; }

        /// <summary>
        /// Identifikacija validacije. Ukoliko je <see cref="MonitoringQuestionValidationFailure.CustomValidation"/> onda je u pitanju validacija definisana konfiguracijom pitanja.
        /// Za default validacije definisane u OAM CMS-u vidi vrednosti <see cref="MonitoringQuestionValidationFailure"/>
        /// </summary>
        public MonitoringQuestionValidationFailure Identification { get; internal set; }

        /// <summary>
        /// Tekst validacije koji je definisan konfiguracijom pitanja.
        /// </summary>
        public string ValidationText { get; internal set; }

        /// <summary>
        /// Sadrži detalje delova odgovora koji su pali. Ukoliko u validaciji postoji više pod uslova (pod validacija) neuspela validacija može za jedan validacioni tekst sadržati detalje više od jednog odgovora.
        /// </summary>
        public IEnumerable<MonitoringQuestionPartialValidation> FailedPartialValidations { get; internal set; }
    }
}
