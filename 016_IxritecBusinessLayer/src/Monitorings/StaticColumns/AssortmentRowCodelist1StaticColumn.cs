/*
 * Declares the AssortmentRowCodelist1 static column, which passes 1571 and the expression
 * TemporaryAssortmentProductRow.Codelist1 to AssortmentRowCodelistStaticColumn and only adds its
 * column type.
 */
namespace Ixritec.BusinessLayer.Monitorings.StaticColumns
{
    internal class AssortmentRowCodelist1StaticColumn : AssortmentRowCodelistStaticColumn
    {
        internal AssortmentRowCodelist1StaticColumn(int monitoringId, int monitoringRowId)
          : base(monitoringId, monitoringRowId, 1571, "TemporaryAssortmentProductRow.Codelist1")
        {
        }

        public override MonitoringStaticColumnType StaticColumnType
        {
            get { return MonitoringStaticColumnType.AssortmentRowCodelist1; }
        }
    }
}
