/*
 * Holds the date, description and description count of the last performed POS audit. The date may
 * be null, the count defaults to 0, and only the date can be changed after construction, from
 * inside the assembly.
 */
using System;
using Ixritec.BusinessLayer.PosMaterials.PosAudits;

namespace Ixritec.ApplicationLayer.PosMaterials.PosAudits
{
    public class LasPerformedPosAudit
    {
        internal LasPerformedPosAudit(DateTime? dateTime, LasPerformedPosAuditDescription description, int descriptionCount = 0)
        {
            this.DateTime = dateTime;
            this.Description = description;
            this.DescriptionCount = descriptionCount;
        }

        public DateTime? DateTime { get; internal set; }

        public LasPerformedPosAuditDescription Description { get; private set; }

        public int DescriptionCount { get; private set; }
    }
}
