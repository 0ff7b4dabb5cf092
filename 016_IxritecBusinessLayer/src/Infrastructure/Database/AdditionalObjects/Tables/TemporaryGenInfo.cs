/*
 * Names TemporaryGenInfo as the only temporary table for the ModuleWithTemporary base.
 */
namespace Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables
{
    internal class TemporaryGenInfo : ModuleWithTemporary
    {
        internal override string[] TableNames => new string[] { "TemporaryGenInfo" };
    }
}
