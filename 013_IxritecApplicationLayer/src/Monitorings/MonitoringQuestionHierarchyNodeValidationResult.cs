/*
 * Adapts a business-layer question validation result for a hierarchy node. TotalSpaceNotDefined
 * maps to a warning message type, TotalSpaceSumNotValid maps to an error type, and any other
 * identification leaves no built-in type.
 */
using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Infrastructure;
using Ixritec.ApplicationLayer.Monitorings.PartialValidation;
using Ixritec.ApplicationLayer.Monitorings.Questions;
using Ixritec.BusinessLayer.Monitorings;

namespace Ixritec.ApplicationLayer.Monitorings
{
    internal class MonitoringQuestionHierarchyNodeValidationResult : MonitoringQuestionValidationResult
    {
        /// <summary>
        /// Null means no built-in message type applies to this result.
        /// </summary>
        private readonly ValidationMessageType? builtInValidationMessageType;

        public MonitoringQuestionHierarchyNodeValidationResult(BusinessLayer.Monitorings.MonitoringQuestionValidationResult monitoringQuestionValidationResult)
            : base(monitoringQuestionValidationResult)
        {
            this.builtInValidationMessageType = null;

            if (monitoringQuestionValidationResult.Identification == MonitoringQuestionValidationFailure.TotalSpaceNotDefined)
            {
                builtInValidationMessageType = ValidationMessageType.TotalSpaceNotDefinedWarning;
            }
            else if (monitoringQuestionValidationResult.Identification == MonitoringQuestionValidationFailure.TotalSpaceSumNotValid)
            {
                builtInValidationMessageType = ValidationMessageType.TotalSpaceSumError;
            }
        }

        public override ValidationMessageType? BuiltInValidationMessageType => builtInValidationMessageType;

        /// <summary>
        /// Ignores both arguments and returns an already completed task whose message is an empty
        /// string.
        /// </summary>
        public override Task<string> CreateValidationMessageAsync(PartialValidationStrings partialValidationStrings, IValueFormatter valueFormatter) => Task.FromResult(String.Empty);
    }
}
