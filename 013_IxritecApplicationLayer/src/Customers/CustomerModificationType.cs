namespace Ixritec.ApplicationLayer.Customers
{
    /// <summary>
    /// Created and Updated are local changes not yet replicated. Rejected means the server turned
    /// down the request.
    /// </summary>
    public enum CustomerModificationType
    {
        /// <summary>
        /// Creation of new customer in AL. Not yet replicated.
        /// </summary>
        Created,
        /// <summary>
        /// CustomerModificationRequest was sent to server but server rejected it.
        /// </summary>
        Rejected,
        /// <summary>
        /// Customer data was changed in AL. Not yet replicated.
        /// </summary>
        Updated
    }
}
