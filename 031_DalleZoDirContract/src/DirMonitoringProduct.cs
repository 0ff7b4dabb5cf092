/*
 * Pairs a product id with the monitoring questions tied to it; it is one entry of
 * MonitoringResponse.Products.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace DalleZo.Dir.Contract
{
    [DataContract(Namespace = Definitions.Namespace)]
    public class DirMonitoringProduct
    {
        [DataMember]
        public int ProductId { get; set; }

        [DataMember]
        public IEnumerable<DirMonitoringQuestion> Questions { get; set; }
    }
}
