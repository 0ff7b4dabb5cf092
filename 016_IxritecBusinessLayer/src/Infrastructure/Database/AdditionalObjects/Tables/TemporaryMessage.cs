/*
 * Names TemporarySentMessages as the only temporary table for the ModuleWithTemporary base.
 */
namespace Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables
{
    internal class TemporaryMessage : ModuleWithTemporary
    {
        internal override string[] TableNames => new string[] { "TemporarySentMessages" };
    }
}
