/*
 * Names the two temporary tables for receivable payments, cash movements and selected receivables,
 * for ModuleWithTemporary.
 */
namespace Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables
{
    internal class TemporaryReceivablePayment : ModuleWithTemporary
    {
        internal override string[] TableNames => new string[] { "TemporaryCashMovement", "TemporarySelectedReceivable" };
    }
}
