
/*
 * A read-only item of a FinalPosAudit that passes its internal id and audit to
 * ReadOnlyPosAuditItem unchanged.
 */
namespace Ixritec.BusinessLayer.PosMaterials.PosAudits
{
    public class ReadOnlyPosAuditItemWithoutSerialNumber : ReadOnlyPosAuditItem
    {
        internal ReadOnlyPosAuditItemWithoutSerialNumber(int posAuditInternalId,
                                                         FinalPosAudit finalPosAudit)
        : base(posAuditInternalId, finalPosAudit)
        {
        }

        /// <summary>
        /// The same value for every instance, which matches a constructor that takes no
        /// serial-number data.
        /// </summary>
        public override PosMaterialSerialNumberType PosMaterialSerialNumberType => PosMaterialSerialNumberType.WithoutSerialNumber;
    }
}
