/*
 * Provides a monitoring column holding a product's assortment rank number, both as a value per
 * product read from the database and as an SQL expression for sorting a product list. The rank is
 * ARR_Number of an AssortmentRankingRow whose Assortment belongs to the monitoring definition's
 * sales team and is valid on the current date, whose AssortmentRanking is 'Final' and valid on
 * that date, and whose AssortmentHeader is 'Consolidated'. GetValue queries once per product and
 * keeps the answer in _values. GetSortingField hands the caller a correlated expression that it
 * must bind and embed in a query over Product.
 */
using System.Collections.Generic;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Monitorings.StaticColumns
{
    internal class AssortmentRankStaticColumn : IntegerStaticColumn
    {
        internal const string SortingStatement =
          @" 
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
           where AssortmentRankingRow.PRD_ID = Product.PRD_ID";
        internal const string AssortmentRankingRowStatement = @"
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
        /// Two comma-separated sort keys: a CASE that gives 0 when the product has a rank and 1
        /// when the subquery finds none, followed by the rank itself. Sorted ascending, ranks 3,
        /// none and 1 become the keys (0,3), (1,null) and (0,1), so the order is 1, then 3, then
        /// the unranked product, wherever the database would otherwise place nulls.
        /// </summary>
        private const string SortingStatementForAssortmentRank = @"
      (case when((select AssortmentRankingRow.ARR_Number  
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
           where AssortmentRankingRow.PRD_ID = Product.PRD_ID) is null) THEN 1 ELSE 0 END), (select AssortmentRankingRow.ARR_Number  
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
        /// <summary>
        /// The full query that GetValue runs; it aliases the rank as Number, the name GetValue
        /// reads, so the alias and the read must change together.
        /// </summary>
        internal const string AssortmentRankingRowProvateStatement = @"select AssortmentRankingRow.ARR_Number as Number 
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
        /// Cache of ranks keyed by product internal id. A null entry records that no rank was
        /// found, so that product is not queried again while this column instance lives.
        /// </summary>
        private readonly Dictionary<int, int?> _values;

        internal AssortmentRankStaticColumn(int monitoringId, int monitoringRowId)
          : base(monitoringId, monitoringRowId)
        {
            _values = new Dictionary<int, int?>();
        }

        internal override MonitoringStaticColumnType StaticColumnType
        {
            get { return MonitoringStaticColumnType.AssortmentRank; }
        }

        internal override string GetSortingField()
        {
            return SortingStatementForAssortmentRank;
        }

        /// <summary>
        /// Returns the cached rank and queries the database only on the first request for a product
        /// id. Because the key is the product id alone, the sales team and current date of that
        /// first request decide what later calls return, and later database changes are not seen.
        /// </summary>
        internal override int? GetValue(Product product, HistoricalMonitoringAnswerStorageProxy historicalMonitoringAnswerStorageProxy)
        {
            if (!_values.ContainsKey(product.ProductInternalId))
            {
                int? value = null;

                // ExecuteQueryTopOne yields at most one row, so when several valid rankings list
                // the product only the first returned is used. The sales team is taken from the
                // definition behind the monitoring answer.
                using (DbDataReaderRow row = DatabaseContext.Current.Database.ExecuteQueryTopOne(
                  AssortmentRankingRowProvateStatement,
                  true,
                  new DbIntParameter("@productInternalId", product.ProductInternalId),
                  new DbDateTimeParameter("@currentDateTime", CurrentDateTime.Instance.Get()),
                  new DbIntParameter("@salesTeamInternalId", historicalMonitoringAnswerStorageProxy.MonitoringAnswer.MonitoringDefinition.SalesTeam.SalesTeamInternalId)))
                {
                    // A null row means no valid, final, consolidated ranking lists the product;
                    // value then stays null and is cached as null.
                    if (row != null)
                    {
                        value = row.GetIntValue("Number");
                    }
                }

                // Stored even when null. The ContainsKey check above means the key is new at this
                // point.
                _values.Add(product.ProductInternalId, value);
            }

            return _values[product.ProductInternalId];
        }
    }
}
