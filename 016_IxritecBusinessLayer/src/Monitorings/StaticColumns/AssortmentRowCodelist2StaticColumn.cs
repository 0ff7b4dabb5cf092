/*
 * Declares the AssortmentRowCodelist2 static column; the base AssortmentRowCodelistStaticColumn
 * does the work with 1572 and TemporaryAssortmentProductRow.Codelist2, and this class only adds
 * the type.
 */
namespace Ixritec.BusinessLayer.Monitorings.StaticColumns
{
    internal class AssortmentRowCodelist2StaticColumn : AssortmentRowCodelistStaticColumn
    {
        internal AssortmentRowCodelist2StaticColumn(int monitoringId, int monitoringRowId)
          : base(monitoringId, monitoringRowId, 1572, "TemporaryAssortmentProductRow.Codelist2")
        {
        }

        public override MonitoringStaticColumnType StaticColumnType
        {
            get { return MonitoringStaticColumnType.AssortmentRowCodelist2; }
        }
    }
}
