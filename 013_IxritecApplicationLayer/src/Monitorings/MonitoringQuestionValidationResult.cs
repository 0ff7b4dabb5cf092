/*
 * Wraps a business-layer validation result for one monitoring question and exposes its type and
 * text to the application layer. Each concrete subclass decides whether a built-in message type
 * applies. It also builds the message text asynchronously from partial validation strings and a
 * value formatter.
 */
using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Infrastructure;
using Ixritec.ApplicationLayer.Monitorings.PartialValidation;
using AL = Ixritec.ApplicationLayer;
using BL = Ixritec.BusinessLayer;

namespace Ixritec.ApplicationLayer.Monitorings
{
    public abstract class MonitoringQuestionValidationResult
    {
        protected readonly BL.Monitorings.MonitoringQuestionValidationResult _monitoringQuestionValidationResult;

        internal MonitoringQuestionValidationResult(BL.Monitorings.MonitoringQuestionValidationResult monitoringQuestionValidationResult)
        {
            _monitoringQuestionValidationResult = monitoringQuestionValidationResult;
        }

        public ValidationResultType Type
        {
            // This is a plain numeric cast, so it depends on both enums sharing the same
            // underlying values.
            get { return (ValidationResultType)_monitoringQuestionValidationResult.Type; }
        }

        public string ValidationText
        {
            get { return _monitoringQuestionValidationResult.ValidationText; }
        }
        public abstract ValidationMessageType? BuiltInValidationMessageType { get; }
        public abstract Task<string> CreateValidationMessageAsync(PartialValidationStrings partialValidationStrings, IValueFormatter valueFormatter);
    }
}
