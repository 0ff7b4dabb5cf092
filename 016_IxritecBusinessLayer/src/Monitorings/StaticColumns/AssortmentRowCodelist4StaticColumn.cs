/*
 * Declares the AssortmentRowCodelist4 static column: AssortmentRowCodelistStaticColumn receives
 * 1574 and TemporaryAssortmentProductRow.Codelist4, and this class adds only the matching column
 * type.
 */
namespace Ixritec.BusinessLayer.Monitorings.StaticColumns
{
    internal class AssortmentRowCodelist4StaticColumn : AssortmentRowCodelistStaticColumn
    {
        internal AssortmentRowCodelist4StaticColumn(int monitoringId, int monitoringRowId)
          : base(monitoringId, monitoringRowId, 1574, "TemporaryAssortmentProductRow.Codelist4")
        {
        }

        public override MonitoringStaticColumnType StaticColumnType
        {
            get { return MonitoringStaticColumnType.AssortmentRowCodelist4; }
        }
    }
}
