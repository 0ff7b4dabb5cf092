/*
 * Provides a monitoring column holding the decimal ARR_NReserved of a product's assortment ranking
 * row, as a cached value per product and as an SQL sort expression. A row qualifies only when its
 * Assortment belongs to the monitoring definition's sales team and is valid on the current date,
 * its AssortmentRanking is 'Final' and valid on that date, and its AssortmentHeader is
 * 'Consolidated'. GetValue queries once per product id and keeps the outcome in _values, null
 * included, while GetSortingField returns an expression that the caller binds against the outer
 * Product row.
 */
using System.Collections.Generic;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Monitorings.StaticColumns
{
    internal class AssortmentRankingRowNReservedStaticColumn : DecimalStaticColumn
    {
        /// <summary>
        /// Two sort keys: 1 when the subquery yields null (no matching row, or a null
        /// ARR_NReserved), otherwise 0, then the value itself. In ascending order, values 2.5, none
        /// and 0.5 get the keys (0,2.5), (1,null) and (0,0.5), which gives 0.5, 2.5, then the
        /// product without a value.
        /// </summary>
        private const string SortingStatementForAssortmentRank = @"
      (case when((select AssortmentRankingRow.ARR_NReserved  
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
           where AssortmentRankingRow.PRD_ID = Product.PRD_ID) is null) THEN 1 ELSE 0 END), (select AssortmentRankingRow.ARR_NReserved  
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
        private const string AssortmentRankingRowStatement = @"select AssortmentRankingRow.ARR_NReserved as Reserved 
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
        /// Per-product cache keyed by product internal id; a null value marks a product that was
        /// already queried without a result.
        /// </summary>
        private readonly Dictionary<int, decimal?> _values;

        public AssortmentRankingRowNReservedStaticColumn(int monitoringId, int monitoringRowId)
          : base(monitoringId, monitoringRowId)
        {
            _values = new Dictionary<int, decimal?>();
        }

        public override MonitoringStaticColumnType StaticColumnType
        {
            get { return MonitoringStaticColumnType.AssortmentRankingRowNReserved; }
        }

        internal override string GetSortingField()
        {
            return SortingStatementForAssortmentRank;
        }

        /// <summary>
        /// Runs the query only for a product id that is not yet cached, so the sales team and
        /// current date of that first call fix the value returned from then on.
        /// </summary>
        internal override decimal? GetValue(Product product, HistoricalMonitoringAnswerStorageProxy historicalMonitoringAnswerStorageProxy)
        {
            if (!_values.ContainsKey(product.ProductInternalId))
            {
                decimal? value = null;

                // At most one row comes back; when several rows qualify, only the first is used.
                using (DbDataReaderRow row = DatabaseContext.Current.Database.ExecuteQueryTopOne(
                  AssortmentRankingRowStatement,
                  true,
                  new DbIntParameter("@productInternalId", product.ProductInternalId),
                  new DbDateTimeParameter("@currentDateTime", CurrentDateTime.Instance.Get()),
                  new DbIntParameter("@salesTeamInternalId", historicalMonitoringAnswerStorageProxy.MonitoringAnswer.MonitoringDefinition.SalesTeam.SalesTeamInternalId)))
                {
                    // No row leaves value null, and null is cached like any other result.
                    if (row != null)
                    {
                        value = row.GetDecimalValue("Reserved");
                    }
                }

                _values.Add(product.ProductInternalId, value);
            }

            return _values[product.ProductInternalId];
        }
    }
}
