/*
 * Asks for the intermediate recognition results of one session, identified by its session and user
 * session Guids.
 */
using System;
using System.Runtime.Serialization;

namespace DalleZo.Dir.Contract
{
    [DataContract(Namespace = Definitions.Namespace)]
    public class RirIntermediateRecognitionDataRequest
    {
        [DataMember]
        public Guid SessionId { get; set; }

        [DataMember]
        public Guid UserSessionId { get; set; }
    }
}
