/*
 * Carries the new validation status of an editable form answer to event handlers; the status is
 * set once at construction.
 */
using System;
using Ixritec.ApplicationLayer.Forms.Data;

namespace Ixritec.ApplicationLayer.Forms
{
    public class ValidationStatusChangedEventArgs : EventArgs
    {
        public EditableFormAnswerValidationStatus ValidationStatus { get; private set; }

        internal ValidationStatusChangedEventArgs(EditableFormAnswerValidationStatus validationStatus)
        {
            ValidationStatus = validationStatus;
        }
    }
}
