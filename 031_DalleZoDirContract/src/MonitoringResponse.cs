/*
 * Returns the monitoring questions for one monitoring definition and answer, grouped by what they
 * target. The groups are products, product categories, brand hierarchy nodes and product
 * codelists, and each entry holds its own question list. The response also lists the scenes with
 * their stitched photo and heat map URLs.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace DalleZo.Dir.Contract
{
    [DataContract(Namespace = Definitions.Namespace)]
    public class MonitoringResponse
    {
        [DataMember]
        public int MonitoringDefId { get; set; }

        [DataMember]
        public int MonitoringAnsId { get; set; }

        [DataMember]
        public IEnumerable<DirMonitoringProduct> Products { get; set; }

        [DataMember]
        public IEnumerable<DirMonitoringProductCategory> ProductCategories { get; set; }

        [DataMember]
        public IEnumerable<DirMonitoringBrandHierarchy> BrandHierarchies { get; set; }

        [DataMember]
        public IEnumerable<DirProductCodelist> ProductCodelists { get; set; }

        [DataMember]
        public IEnumerable<DirMonitoringScene> Scenes { get; set; }
    }

}
