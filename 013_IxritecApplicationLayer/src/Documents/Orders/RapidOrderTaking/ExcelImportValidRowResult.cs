/*
 * Marks a rows-sheet row result that was read without error as valid.
 */
namespace Ixritec.ApplicationLayer.Documents.Orders.RapidOrderTaking
{
    public class ExcelImportValidRowResult : ExcelImportRowResult
    {
        public override bool IsValid => true;
    }
}
