/*
 * Provides a monitoring column holding the text ARR_TReserved of a product's assortment ranking
 * row, both as a cached value per product and as an SQL sort expression. A row counts only if its
 * Assortment belongs to the monitoring definition's sales team and is valid on the current date,
 * its AssortmentRanking is 'Final' and valid on that date, and its AssortmentHeader is
 * 'Consolidated'. GetValue reads the database once per product id and keeps the result in _values,
 * null included. GetSortingField gives callers an expression that is correlated to Product.PRD_ID.
 */
using System.Collections.Generic;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Monitorings.StaticColumns
{
    internal class AssortmentRankingRowTReservedStaticColumn : TextStaticColumn
    {
        /// <summary>
        /// First sort key is 1 when the subquery result is null (either no qualifying row or a null
        /// ARR_TReserved) and 0 otherwise; the second is the text. So with 'Y', none and 'X', the
        /// ascending keys (0,'X'), (0,'Y') and (1,null) put the product without text last.
        /// </summary>
        private const string SortingStatementForAssortmentRank = @"
      (case when((select AssortmentRankingRow.ARR_TReserved  
            from AssortmentRankingRow 
            join Assortment 
              ON Assortment.ARD_ID = AssortmentRankingRow.ARD_ID
             and Assortment.ST_ID = @salesTeamIdForSorting
             and Coalesce(date(Assortment.ASS_ValidFrom), date(@currentDateTimeSorting)) <= date(@currentDateTimeSorting) 
             and Coalesce(date(Assortment.ASS_ValidTill), date(@currentDateTimeSorting)) >= date(@currentDateTimeSorting) 
            join AssortmentRanking 
              on AssortmentRanking.ARD_ID = Assortment.ARD_ID
             and AssortmentRanking.ARD_Status = 'Final'
             and (   AssortmentRanking.ARD_ValidFrom is NULL
                  or date(AssortmentRanking.ARD_ValidFrom) <= date(@currentDateTimeSorting)
                 )
             and (   AssortmentRanking.ARD_ValidTill is NULL
                  or date(AssortmentRanking.ARD_ValidTill) >= date(@currentDateTimeSorting)
                 )
            join AssortmentHeader 
              on AssortmentHeader.ASS_ID = Assortment.ASS_ID
             and AssortmentHeader.ASSH_Status = 'Consolidated'
           where AssortmentRankingRow.PRD_ID = Product.PRD_ID) is null) THEN 1 ELSE 0 END), (select AssortmentRankingRow.ARR_TReserved  
            from AssortmentRankingRow 
            join Assortment 
              ON Assortment.ARD_ID = AssortmentRankingRow.ARD_ID
             and Assortment.ST_ID = @salesTeamIdForSorting
             and Coalesce(date(Assortment.ASS_ValidFrom), date(@currentDateTimeSorting)) <= date(@currentDateTimeSorting) 
             and Coalesce(date(Assortment.ASS_ValidTill), date(@currentDateTimeSorting)) >= date(@currentDateTimeSorting) 
            join AssortmentRanking 
              on AssortmentRanking.ARD_ID = Assortment.ARD_ID
             and AssortmentRanking.ARD_Status = 'Final'
             and (   AssortmentRanking.ARD_ValidFrom is NULL
                  or date(AssortmentRanking.ARD_ValidFrom) <= date(@currentDateTimeSorting)
                 )
             and (   AssortmentRanking.ARD_ValidTill is NULL
                  or date(AssortmentRanking.ARD_ValidTill) >= date(@currentDateTimeSorting)
                 )
            join AssortmentHeader 
              on AssortmentHeader.ASS_ID = Assortment.ASS_ID
             and AssortmentHeader.ASSH_Status = 'Consolidated'
           where AssortmentRankingRow.PRD_ID = Product.PRD_ID)";
        private const string AssortmentRankingRowStatement = @"select AssortmentRankingRow.ARR_TReserved as Reserved 
           from AssortmentRankingRow 
           join Assortment 
             on Assortment.ARD_ID = AssortmentRankingRow.ARD_ID
            and Assortment.ST_ID = @salesTeamInternalId
            and Coalesce(date(Assortment.ASS_ValidFrom), date(@currentDateTime)) <= date(@currentDateTime) 
            and Coalesce(date(Assortment.ASS_ValidTill), date(@currentDateTime)) >= date(@currentDateTime) 
           join AssortmentRanking 
             on AssortmentRanking.ARD_ID = Assortment.ARD_ID
            and AssortmentRanking.ARD_Status = 'Final'
            and (   AssortmentRanking.ARD_ValidFrom is NULL
                 or date(AssortmentRanking.ARD_ValidFrom) <= date(@currentDateTime)
                )
            and (   AssortmentRanking.ARD_ValidTill is NULL
                 or date(AssortmentRanking.ARD_ValidTill) >= date(@currentDateTime)
                )
           join AssortmentHeader 
             on AssortmentHeader.ASS_ID = Assortment.ASS_ID
            and AssortmentHeader.ASSH_Status = 'Consolidated'
          where AssortmentRankingRow.PRD_ID = @productInternalId";
        /// <summary>
        /// Per-product cache keyed by product internal id; it holds null for a product whose lookup
        /// found nothing, so that product is not queried twice.
        /// </summary>
        private readonly Dictionary<int, string> _values;

        internal AssortmentRankingRowTReservedStaticColumn(int monitoringId, int monitoringRowId)
          : base(monitoringId, monitoringRowId)
        {
            _values = new Dictionary<int, string>();
        }

        public override MonitoringStaticColumnType StaticColumnType
        {
            get { return MonitoringStaticColumnType.AssortmentRankingRowTReserved; }
        }

        internal override string GetSortingField()
        {
            return SortingStatementForAssortmentRank;
        }

        /// <summary>
        /// Only the first call for a product id reaches the database; its sales team and date
        /// decide the cached value returned to every later call on this instance.
        /// </summary>
        internal override string GetValue(Product product, HistoricalMonitoringAnswerStorageProxy historicalMonitoringAnswerStorageProxy)
        {
            if (!_values.ContainsKey(product.ProductInternalId))
            {
                string value = null;

                // Top-one query: if several rows qualify, the first returned is used.
                using (DbDataReaderRow row = DatabaseContext.Current.Database.ExecuteQueryTopOne(
                  AssortmentRankingRowStatement,
                  true,
                  new DbIntParameter("@productInternalId", product.ProductInternalId),
                  new DbDateTimeParameter("@currentDateTime", CurrentDateTime.Instance.Get()),
                  new DbIntParameter("@salesTeamInternalId", historicalMonitoringAnswerStorageProxy.MonitoringAnswer.MonitoringDefinition.SalesTeam.SalesTeamInternalId)))
                {
                    // Without a row, value stays null and is cached that way.
                    if (row != null)
                    {
                        value = row.GetStringValue("Reserved", true);
                    }
                }

                // Caching the null too keeps a product with no text from being queried again.
                _values.Add(product.ProductInternalId, value);
            }

            return _values[product.ProductInternalId];
        }
    }
}
