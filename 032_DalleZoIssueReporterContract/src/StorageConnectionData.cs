/*
 * Serializable storage connection made of a connection string and a storage kind, compared by
 * value over both.
 */
using System.Runtime.Serialization;

namespace DalleZo.IssueReporter.Contract
{
    [DataContract(Namespace = Definitions.Namespace)]
    public class StorageConnectionData
    {
        [DataMember]
        public string ConnectionString { get; set; }

        [DataMember]
        public StorageType StorageType { get; set;  }

        /// <summary>
        /// Equality first checks for the same instance through base.Equals, then compares both
        /// fields. A null or non-matching argument gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            var isEqual = false;
            if (obj is StorageConnectionData connectionData)
            {
                isEqual = base.Equals(obj);
                if (isEqual == false)
                {
                    isEqual = connectionData.ConnectionString == ConnectionString && connectionData.StorageType == StorageType;
                }
            }
            return isEqual;
        }
    }
}
