/*
 * Upload result with no members of its own; only the inherited flag is serialized.
 */
using System.Runtime.Serialization;

namespace DalleZo.IssueReporter.Contract
{
    [DataContract(Namespace = Definitions.Namespace)]
    public class UploadPackageResult:IssueReporterRequestResult
    {
    }
}
