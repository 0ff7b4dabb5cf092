/*
 * Data contract reporting which package file was installed and when; an unset date serializes as
 * DateTime.MinValue.
 */
using System;
using System.Runtime.Serialization;

namespace Ixritec.Updater.Contract
{
    [DataContract(Namespace = Definitions.Namespace)]
    public class InstallationResult
    {
        [DataMember]
        public string InstalledPackageFileName { get; set; }
        [DataMember]
        public DateTime InstallationDate { get; set; }  
    }
}
