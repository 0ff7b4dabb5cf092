/*
 * Marks a header field result that was read without error as valid.
 */
namespace Ixritec.ApplicationLayer.Documents.Orders.RapidOrderTaking
{
    public class ExcelImportValidHeaderResult : ExcelImportHeaderResult
    {
        public override bool IsValid => true;
    }
}
