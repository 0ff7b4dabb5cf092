/*
 * Marks a package as either a full or an incremental update.
 */
using System.Runtime.Serialization;

namespace Ixritec.Updater.Contract
{
    public enum PackageType
    {
        [EnumMember]
        Full,
        [EnumMember]
        Incremental
    }
}
