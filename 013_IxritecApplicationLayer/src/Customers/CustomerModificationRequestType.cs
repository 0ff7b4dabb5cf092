namespace Ixritec.ApplicationLayer.Customers
{
    /// <summary>
    /// Whether a customer modification request is a regular request or a draft.
    /// </summary>
    public enum CustomerModificationRequestType
    {
        /// <summary>
        /// REGULAR CUSTOMER MODIFICATION REQUEST.
        /// </summary>
        CustomerModificationRequest,
        /// <summary>
        /// CUSTOMER MODIFICATION REQUEST IN DRAFT STATE.
        /// </summary>
        CustomerModificationRequestDraft
    }
}
