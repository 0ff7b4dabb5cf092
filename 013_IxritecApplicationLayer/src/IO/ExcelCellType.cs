/*
 * Kinds of Excel cell content; any other content counts as Unsupported.
 */
namespace Ixritec.ApplicationLayer.IO
{
    public enum ExcelCellType
    {
        Empty,
        String,
        Integer,
        Double,
        Unsupported
    }
}
