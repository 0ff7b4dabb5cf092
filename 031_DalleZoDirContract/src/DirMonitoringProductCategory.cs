/*
 * Pairs a product category id with its monitoring questions; it is one entry of
 * MonitoringResponse.ProductCategories.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace DalleZo.Dir.Contract
{
    [DataContract(Namespace = Definitions.Namespace)]
    public class DirMonitoringProductCategory
    {
        [DataMember]
        public int ProductCategoryId { get; set; }

        [DataMember]
        public IEnumerable<DirMonitoringQuestion> Questions { get; set; }
    }
}
