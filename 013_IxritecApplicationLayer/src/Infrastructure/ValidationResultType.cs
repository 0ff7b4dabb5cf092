namespace Ixritec.ApplicationLayer.Infrastructure
{
    /// <summary>
    /// The enum is used as one of <see cref="ValidationResult"/>'s properties' values
    /// </summary>
    public enum ValidationResultType
    {
        /// <summary>
        /// Error is 0 and therefore the default.
        /// </summary>
        Error,
        Warning
    }
}
