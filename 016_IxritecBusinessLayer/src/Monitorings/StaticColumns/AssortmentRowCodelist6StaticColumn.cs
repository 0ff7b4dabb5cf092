/*
 * Declares the AssortmentRowCodelist6 static column; it gives 1576 and
 * TemporaryAssortmentProductRow.Codelist6 to AssortmentRowCodelistStaticColumn and only supplies
 * the column type.
 */
namespace Ixritec.BusinessLayer.Monitorings.StaticColumns
{
    internal class AssortmentRowCodelist6StaticColumn : AssortmentRowCodelistStaticColumn
    {
        internal AssortmentRowCodelist6StaticColumn(int monitoringId, int monitoringRowId)
          : base(monitoringId, monitoringRowId, 1576, "TemporaryAssortmentProductRow.Codelist6")
        {
        }

        public override MonitoringStaticColumnType StaticColumnType
        {
            get { return MonitoringStaticColumnType.AssortmentRowCodelist6; }
        }
    }
}
