/*
 * Names TemporaryCostCenter as the only temporary table for the ModuleWithTemporary base.
 */
namespace Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables
{
    internal class TemporaryCostCenter : ModuleWithTemporary
    {
        internal override string[] TableNames => new string[] { "TemporaryCostCenter" };
    }
}
