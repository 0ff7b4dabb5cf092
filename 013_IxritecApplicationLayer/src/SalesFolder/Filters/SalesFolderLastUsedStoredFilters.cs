/*
 * Holds the last used sales-folder filter as a string under the data-contract name SALES_FOLDER.
 */
using System.Runtime.Serialization;

namespace Ixritec.ApplicationLayer.SalesFolder.Filters
{
    [DataContract]
    internal class SalesFolderLastUsedStoredFilters
    {
        [DataMember(Name = "SALES_FOLDER")]
        internal string LastUsedFilterInSalesFolder { get; set; }
    }
}
