/*
 * Internal invoice item type; Normal, value 1, is the only member defined.
 */
namespace Ixritec.BusinessLayer.Documents.Invoices
{
    internal enum InvoiceItemIntTypes
    {
        Normal = 1,
    }
}
