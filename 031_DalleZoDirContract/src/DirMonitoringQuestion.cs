/*
 * One monitoring question, identified by number, with its automatic answer carried as a string.
 */
using System.Runtime.Serialization;

namespace DalleZo.Dir.Contract
{
    [DataContract(Namespace = Definitions.Namespace)]
    public class DirMonitoringQuestion
    {
        [DataMember]
        public int QuestionId { get; set; }

        [DataMember]
        public string AutomaticAnswer { get; set; }
    }
}
