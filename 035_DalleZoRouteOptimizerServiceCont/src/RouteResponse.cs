/*
 * Output of route creation: the route entries plus an overall success flag, apart from each
 * Route's own flag. It is serialized under the Definitions namespace.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace DalleZo.RouteOptimizerService.Contract
{
    [DataContract(Namespace = Definitions.Namespace)]
    public class RouteResponse
    {
        [DataMember]
        public IEnumerable<Route> OptimizedRoutes { get; set; }

        [DataMember]
        public bool RouteWasCreateSuccessfully { get; set; }
    }
}
