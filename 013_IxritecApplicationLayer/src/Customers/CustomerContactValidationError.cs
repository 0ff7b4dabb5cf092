namespace Ixritec.ApplicationLayer.Customers
{
    /// <summary>
    /// NameOrSurnameMustBeFilled applies only when both fields are empty; the TooLong members are
    /// checked per field.
    /// </summary>
    public enum CustomerContactValidationError
    {
        /// <summary>
        ///     Either Surname or Name has to be non-empty.
        /// </summary>
        NameOrSurnameMustBeFilled,

        SurnameTooLong,
        NameTooLong,
        TitleTooLong,

        SalutationTooLong,
        PhoneTooLong,
        MobileTooLong,
        FaxTooLong,
        EmailTooLong
    }
}
