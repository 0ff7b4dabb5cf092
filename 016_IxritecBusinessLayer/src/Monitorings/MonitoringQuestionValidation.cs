using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.BusinessLayer.Monitorings
{
    /// <summary>
    /// Objekat koji sadrži informacije o validaciji pitanja u monitoringu i listu svih neuspelih pojedinačnih validacija.
    /// </summary>
    public class MonitoringQuestionValidation
    {
        /// <summary>
        /// Instances are created only inside this assembly. The list starts empty, so a question
        /// with no recorded failures reports Result as true.
        /// </summary>
        internal MonitoringQuestionValidation()
        {
            _failedValidations = new List<MonitoringQuestionValidationResult>();
        }

        private readonly List<MonitoringQuestionValidationResult> _failedValidations;

        /// <summary>
        /// Ukupan rezultat validacije. Ukoliko je true odgovor nema validacionih grešaka.
        /// </summary>
        public bool Result => FailedValidations.All(x => x.Type != ValidationResultType.Error);

        /// <summary>
        /// Lista svih pojedinačnih validacija koje su pale.
        /// </summary>
        public IEnumerable<MonitoringQuestionValidationResult> FailedValidations => _failedValidations;

        /// <summary>
        /// Failures are kept in the order they are added, and duplicates are not filtered. Only
        /// entries of type Error make Result false; any number of Warnings still leaves Result
        /// true.
        /// </summary>
        internal void AddFailedValidation(MonitoringQuestionValidationResult validationResult)
        {
            _failedValidations.Add(validationResult);
        }
    }
}
