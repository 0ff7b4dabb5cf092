using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.BusinessLayer.Monitorings
{
    /// <summary>
    /// Monitoring's answers validation
    /// </summary>
    public class MonitoringAnswerValidation
    {
        private readonly List<MonitoringAnswerValidationResult> _failedValidations;

        internal MonitoringAnswerValidation()
        {
            _failedValidations = new List<MonitoringAnswerValidationResult>();
        }

        /// <summary>
        /// Indicates whether answer validations passed
        /// </summary>
        public bool Result => FailedValidations.All(x => x.Type != ValidationResultType.Error);
        /// <summary>
        /// Answer's failed validations
        /// </summary>
        public IEnumerable<MonitoringAnswerValidationResult> FailedValidations => _failedValidations;

        /// <summary>
        /// Failures are only appended, never removed or deduplicated, so the same failure added
        /// twice shows up twice.
        /// </summary>
        internal void AddFailedValidation(MonitoringAnswerValidationResult validationResult)
        {
            _failedValidations.Add(validationResult);
        }
    }

    /// <summary>
    /// Monitoring's answer validation result
    /// </summary>
    public class MonitoringAnswerValidationResult
    {
        internal MonitoringAnswerValidationResult(ValidationResultType type, MonitoringAnswerValidationFailure identification)
        {
            Type = type;
            Identification = identification;
        }

        /// <summary>
        /// Validation result type
        /// </summary>
        public ValidationResultType Type { get; internal set; }
        /// <summary>
        /// Failed validation identification
        /// </summary>
        public MonitoringAnswerValidationFailure Identification { get; internal set; }
    }
}
