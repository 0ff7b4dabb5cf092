/*
 * Supplies the ModuleWithTemporary base with one table name; each read of TableNames builds a new
 * array.
 */
namespace Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables
{
    internal class TemporaryBookingSheetOrder : ModuleWithTemporary
    {
        internal override string[] TableNames { get { return new[] { "TemporaryBookingSheetOrders" }; } }
    }
}
