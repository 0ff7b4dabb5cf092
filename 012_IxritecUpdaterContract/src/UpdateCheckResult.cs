/*
 * Result of an update check: whether an update is available, plus an optional deadline that is
 * null when none is set.
 */
using System;
using System.Runtime.Serialization;

namespace Ixritec.Updater.Contract
{
    [DataContract(Namespace = Definitions.Namespace)]
    public class UpdateCheckResult
    {
        [DataMember]
        public Boolean IsUpdateAvailable { get; set; }

        [DataMember]
        public DateTime? DeadlineDate { get; set; }
    }
}
