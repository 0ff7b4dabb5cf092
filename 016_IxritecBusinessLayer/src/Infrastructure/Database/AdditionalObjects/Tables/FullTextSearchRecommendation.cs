/*
 * Points the shared full-text filter building at the FullTextSearchRecommendation table,
 * unchanged.
 */
namespace Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables
{
   internal class FullTextSearchRecommendation : FullTextSearchTable
   {
      public FullTextSearchRecommendation() : base("FullTextSearchRecommendation")
      {
      }
   }
}
