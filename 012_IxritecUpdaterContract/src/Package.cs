/*
 * Describes an updater package as a data contract and gives it value equality over its fields.
 * Equals and GetHashCode agree, so packages can serve as keys in hash sets and dictionaries.
 */
using System.Runtime.Serialization;
using System.Text;

namespace Ixritec.Updater.Contract
{
    [DataContract(Namespace = Definitions.Namespace)]
	public class Package
	{
		[DataMember]
		public string Id
		{
			get;
			set;
		}

        [DataMember]
        public string Platform
        {
            get;
            set;
        }

        [DataMember]
        public PackageType Type
        {
            get;
            set;
        }

        [DataMember]
        public long Size
        {
            get;
            set;
        }

        [DataMember]
        public string Description
        {
            get;
            set;
        }

        public override int GetHashCode()
        {
            // Hashes only Id, mapping null to empty, so packages Equals treats as equal (same Id,
            // or null versus "") share a hash.
            return (this.Id ?? string.Empty).GetHashCode();
        }

        public override bool Equals(object obj)
        {
            bool retVal = false;
            Package package = obj as Package;
            if (package != null)
            {
                // Platform is not compared, so packages differing only in platform are equal; a
                // null Id matches an empty one.
                retVal = ((this.Id == package.Id || (string.IsNullOrEmpty(this.Id) && string.IsNullOrEmpty(package.Id))) &&
                    this.Size == package.Size &&
                    this.Type == package.Type &&
                    this.Description == package.Description);
            }
            return retVal;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder(255);
            // GetType() prints the full type name, for example "Ixritec.Updater.Contract.Package:
            // Id=a, Type=Full, Size=10, Description=x".
            sb.AppendFormat("{0}: Id={1}, Type={2}, Size={3}, Description={4}",
                this.GetType(),
                this.Id,
                this.Type,
                this.Size,
                this.Description);
            return sb.ToString();
        }
    }
}
