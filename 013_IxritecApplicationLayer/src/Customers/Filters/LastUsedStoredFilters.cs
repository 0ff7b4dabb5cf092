/*
 * Holds the last used filter for each of four modules as a string, serialized by data contract.
 */
using System.Runtime.Serialization;

namespace Ixritec.ApplicationLayer.Customers.Filters
{
    /// <summary>
    /// Last used filters, serialized per module.
    /// </summary>
    [DataContract]
    internal class LastUsedStoredFilters
    {
        /// <summary>
        /// The DataMember names, not the property names, are the stored keys, so changing a Name
        /// stops existing saved data from being read into that property.
        /// </summary>
        [DataMember(Name = "CUSTOMER_MODULE")]
        internal string LastUsedFilterInCustomers { get; set; }

        [DataMember(Name = "ADD_TO_ROUTE")]
        internal string LastUsedFilterInAddToRoute { get; set; }

        [DataMember(Name = "MULTIPLANNING")]
        internal string LastUsedFilterInRoutePlanning { get; set; }

        [DataMember(Name = "ROUTE_TEMPLATES")]
        internal string LastUsedFilterInRouteTemplates { get; set; }
    }
}
