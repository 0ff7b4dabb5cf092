/*
 * One product in a session, given by id, with two flags: whether it is listed and whether it is
 * extending.
 */
using System.Runtime.Serialization;

namespace DalleZo.Dir.Contract
{
    [DataContract(Namespace = Definitions.Namespace)]
    public class DirSessionProduct
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public bool IsListed { get; set; }

        [DataMember]
        public bool Extending { get; set; }
    }
}
