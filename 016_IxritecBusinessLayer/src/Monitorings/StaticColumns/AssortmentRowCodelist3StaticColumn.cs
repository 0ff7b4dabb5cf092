/*
 * Declares the AssortmentRowCodelist3 static column, handing 1573 and
 * TemporaryAssortmentProductRow.Codelist3 to AssortmentRowCodelistStaticColumn and reporting its
 * own column type.
 */
namespace Ixritec.BusinessLayer.Monitorings.StaticColumns
{
    internal class AssortmentRowCodelist3StaticColumn : AssortmentRowCodelistStaticColumn
    {
        internal AssortmentRowCodelist3StaticColumn(int monitoringId, int monitoringRowId)
          : base(monitoringId, monitoringRowId, 1573, "TemporaryAssortmentProductRow.Codelist3")
        {
        }

        public override MonitoringStaticColumnType StaticColumnType
        {
            get { return MonitoringStaticColumnType.AssortmentRowCodelist3; }
        }
    }
}
