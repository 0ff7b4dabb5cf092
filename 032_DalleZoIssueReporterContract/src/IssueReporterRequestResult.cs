/*
 * Base data-contract result that carries only a success flag.
 */
using System.Runtime.Serialization;

namespace DalleZo.IssueReporter.Contract
{
    [DataContract(Namespace = Definitions.Namespace)]
    public class IssueReporterRequestResult
    {
        [DataMember]
        public bool IsSuccessful { get; set; }
    }
}
