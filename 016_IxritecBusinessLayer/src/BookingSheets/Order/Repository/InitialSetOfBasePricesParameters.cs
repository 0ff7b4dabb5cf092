/*
 * Internal value type holding three string fields: Type, Id, DisplayIn.
 */
namespace Ixritec.BusinessLayer.BookingSheets.Order.Repository
{
    internal struct InitialSetOfBasePricesParameters
    {
        internal string Type, Id, DisplayIn;
    }
}
