namespace Ixritec.ApplicationLayer.RouteTemplates
{
    /// <summary>
    /// Groups activity types to be customer or non-customer
    /// </summary>
    public enum ActivityTypeGroup
    {
        Customer,
        NonCustomer,
        /// <summary>
        /// Last member, so it is 2; moving it would change stored numbers.
        /// </summary>
        All
    }
}
