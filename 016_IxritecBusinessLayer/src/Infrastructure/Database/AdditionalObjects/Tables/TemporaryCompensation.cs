/*
 * Lists the four temporary compensation tables for the ModuleWithTemporary base; every access
 * builds a fresh array.
 */
namespace Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables
{
    internal class TemporaryCompensation : ModuleWithTemporary
    {
        internal override string[] TableNames =>
            new string[] { "TemporaryCompensation", "TemporaryCompensationItem", "TemporaryCompensationBasePrice", "TemporaryCompensationItemBatch" };
    }
}
