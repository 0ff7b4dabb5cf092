namespace Ixritec.ApplicationLayer.Forms.Data
{
    /// <summary>
    /// The enum is used as a result of <see cref="EditableFormAnswer"/>'s save validation
    /// </summary>
    public enum EditableFormAnswerSaveValidationStatus
    {
        /// <summary>
        /// Results of the save check, which is separate from the warning and error validation
        /// status.
        /// </summary>
        IsValid,
        IsEmpty,
        SignatureIsRequired
    }
}
