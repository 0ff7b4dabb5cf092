/*
 * Points the shared full-text filter building at the FullTextSearchMonitoringDefinition table,
 * unchanged.
 */
namespace Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables
{
   internal class FullTextSearchMonitoringDefinition : FullTextSearchTable
   {
      public FullTextSearchMonitoringDefinition() : base("FullTextSearchMonitoringDefinition")
      {
      }
   }
}
