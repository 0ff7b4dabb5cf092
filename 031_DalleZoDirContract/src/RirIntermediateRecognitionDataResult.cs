/*
 * Returns intermediate recognition results as a single string; this contract does not set its
 * format.
 */
using System.Runtime.Serialization;

namespace DalleZo.Dir.Contract
{
    [DataContract(Namespace = Definitions.Namespace)]
    public class RirIntermediateRecognitionDataResult
    {
        [DataMember]
        public string IntermediateRecognitionResults { get; set; }
    }
}
