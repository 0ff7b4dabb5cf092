/*
 * Serializable fault payload whose Message member is required, so deserialization fails without
 * it.
 */
using System.Runtime.Serialization;

namespace Ixritec.Updater.Contract
{
    [DataContract(Namespace = Definitions.Namespace)]
    public class FaultDetail
    {
        [DataMember(IsRequired = true)]
        public string Message { get; set; }
    }
}
