/*
 * Declares the AssortmentRowCodelist5 static column, which relies on
 * AssortmentRowCodelistStaticColumn with 1575 and TemporaryAssortmentProductRow.Codelist5 and only
 * names its column type.
 */
namespace Ixritec.BusinessLayer.Monitorings.StaticColumns
{
    internal class AssortmentRowCodelist5StaticColumn : AssortmentRowCodelistStaticColumn
    {
        internal AssortmentRowCodelist5StaticColumn(int monitoringId, int monitoringRowId)
          : base(monitoringId, monitoringRowId, 1575, "TemporaryAssortmentProductRow.Codelist5")
        {
        }

        public override MonitoringStaticColumnType StaticColumnType
        {
            get { return MonitoringStaticColumnType.AssortmentRowCodelist5; }
        }
    }
}
