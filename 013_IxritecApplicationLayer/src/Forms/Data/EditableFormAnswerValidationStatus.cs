namespace Ixritec.ApplicationLayer.Forms.Data
{
    /// <summary>
    /// The enum is used as a result of <see cref="EditableFormAnswer"/>'s validation
    /// </summary>
    public enum EditableFormAnswerValidationStatus
    {
        /// <summary>
        /// Only OneOrMoreErrorValidationsFailed reports error failures. The middle value means that
        /// only warnings failed.
        /// </summary>
        IsValid,
        FailedOnlyWarningValidations,
        OneOrMoreErrorValidationsFailed
    }
}
