/*
 * Provides a monitoring column holding the text ARR_TReserved2 of a product's assortment ranking
 * row, as a cached value per product and as an SQL sort expression. Only rows whose Assortment
 * belongs to the monitoring definition's sales team and is valid on the current date, whose
 * AssortmentRanking is 'Final' and valid then, and whose AssortmentHeader is 'Consolidated' count.
 * GetValue asks the database once per product id and remembers the answer in _values, including a
 * missing one. GetSortingField returns an expression that the caller embeds in a query over
 * Product.
 */
using System.Collections.Generic;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Monitorings.StaticColumns
{
    internal class AssortmentRankingRowTReserved2StaticColumn : TextStaticColumn
    {
        /// <summary>
        /// Two sort keys: the CASE gives 1 when the subquery returns null, whether the row is
        /// missing or the column is null, and 0 otherwise, followed by the text itself. Ascending,
        /// the values 'B', none and 'A' get the keys (0,'B'), (1,null) and (0,'A'), so the order is
        /// 'A', 'B', then the product without text.
        /// </summary>
        private const string SortingStatementForAssortmentRank = @"
      (case when((select AssortmentRankingRow.ARR_TReserved2  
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
           where AssortmentRankingRow.PRD_ID = Product.PRD_ID) is null) THEN 1 ELSE 0 END), (select AssortmentRankingRow.ARR_TReserved2  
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
        private const string AssortmentRankingRowStatement = @"select AssortmentRankingRow.ARR_TReserved2 as Reserved 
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
        /// Cache keyed by product internal id. A null entry means the product was queried and
        /// yielded no text, so it is not queried again.
        /// </summary>
        private readonly Dictionary<int, string> _values;

        public AssortmentRankingRowTReserved2StaticColumn(int monitoringId, int monitoringRowId) : base(monitoringId, monitoringRowId)
        {
            _values = new Dictionary<int, string>();
        }

        public override MonitoringStaticColumnType StaticColumnType
        {
            get { return MonitoringStaticColumnType.AssortmentRankingRowTReserved2; }
        }

        internal override string GetSortingField()
        {
            return SortingStatementForAssortmentRank;
        }

        /// <summary>
        /// Queries only on a cache miss; the key ignores the sales team and date, so the first call
        /// for a product decides its value for this instance.
        /// </summary>
        internal override string GetValue(Product product, HistoricalMonitoringAnswerStorageProxy historicalMonitoringAnswerStorageProxy)
        {
            if (!_values.ContainsKey(product.ProductInternalId))
            {
                string value = null;

                // At most one row is read, so only the first of several qualifying rows counts.
                using (DbDataReaderRow row = DatabaseContext.Current.Database.ExecuteQueryTopOne(
                  AssortmentRankingRowStatement,
                  true,
                  new DbIntParameter("@productInternalId", product.ProductInternalId),
                  new DbDateTimeParameter("@currentDateTime", CurrentDateTime.Instance.Get()),
                  new DbIntParameter("@salesTeamInternalId", historicalMonitoringAnswerStorageProxy.MonitoringAnswer.MonitoringDefinition.SalesTeam.SalesTeamInternalId)))
                {
                    // A null row means nothing qualifies, and value stays null.
                    if (row != null)
                    {
                        value = row.GetStringValue("Reserved", true);
                    }
                }

                // The result is stored even when it is null, so the next call for this product
                // returns it without a query.
                _values.Add(product.ProductInternalId, value);
            }

            return _values[product.ProductInternalId];
        }
    }
}
