/*
 * Result that adds storage connection data to the success flag inherited from the base result.
 */
using System.Runtime.Serialization;

namespace DalleZo.IssueReporter.Contract
{
    [DataContract(Namespace = Definitions.Namespace)]
    public class StorageConnectionResult:IssueReporterRequestResult
    {
        [DataMember]
        public StorageConnectionData ConnectionData { get; set; }
    }
}
