// Stand-in for FlexCel.Core.ExcelFile: the base of XlsFile that anchors and metrics take.
namespace FlexCel.Core
{
    public abstract class ExcelFile
    {
        public abstract int GetColWidth(int col);

        public abstract int GetRowHeight(int row);
    }
}
