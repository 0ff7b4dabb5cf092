/*
 * Reads the integer ARR_LReserved field of a product's ranking row in the sales team's currently
 * valid, final and consolidated assortment, as a per-product value and as a SQL sort expression.
 * GetValue queries once per product internal id and keeps the answer, null included, in a
 * per-instance dictionary. GetSortingField returns fixed SQL that only works inside an outer query
 * over Product that binds the sorting parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Monitorings.StaticColumns
{
	internal class AssortmentRankingRowLReservedStaticColumn : IntegerStaticColumn
	{
        /// <summary>
        /// Cache from product internal id to the field value; null entries mark products already
        /// queried without a result. The key ignores sales team and date, so the first answer for a
        /// product is kept for the instance's lifetime.
        /// </summary>
        private readonly Dictionary<int, Int32?> _values;
        public AssortmentRankingRowLReservedStaticColumn(int monitoringId, int monitoringRowId)
            : base(monitoringId, monitoringRowId)
        {
            _values = new Dictionary<int, Int32?>();
        }

        internal override MonitoringStaticColumnType StaticColumnType
        {
            get { return MonitoringStaticColumnType.AssortmentRankingRowLReserved; }
        }

        /// <summary>
        /// Two sort keys, both correlated on the outer Product.PRD_ID. The case expression is 1
        /// when the field is null or no ranking row qualifies and 0 otherwise; the second key
        /// orders by the integer. Example: values 2, null, 9 sort ascending as 2, 9, null.
        /// </summary>
        private const String SortingStatementForAssortmentRank = @"
      (case when((select AssortmentRankingRow.ARR_LReserved  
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
           where AssortmentRankingRow.PRD_ID = Product.PRD_ID) is null) THEN 1 ELSE 0 END), (select AssortmentRankingRow.ARR_LReserved  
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
        private const String AssortmentRankingRowStatement = @"select AssortmentRankingRow.ARR_LReserved as Reserved 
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

#region DataRetrieving binding
        internal override string GetSortingField()
        {
            return SortingStatementForAssortmentRank;
        }

        /// <summary>
        /// Returns the field for the product under the sales team of the answer's monitoring
        /// definition at CurrentDateTime, or null when no row qualifies.
        /// </summary>
        internal override Int32? GetValue(Product product, HistoricalMonitoringAnswerStorageProxy historicalMonitoringAnswerStorageProxy)
        {
            // Only a cache miss reaches the database, so each product is queried at most once per
            // instance.
            if (!_values.ContainsKey(product.ProductInternalId))
            {
                Int32? value = null;
                using (DbDataReaderRow dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(
                    AssortmentRankingRowStatement,
                    true,
                    new DbIntParameter("@productInternalId", product.ProductInternalId),
                    new DbDateTimeParameter("@currentDateTime", CurrentDateTime.Instance.Get()),
                    new DbIntParameter("@salesTeamInternalId", historicalMonitoringAnswerStorageProxy.MonitoringAnswer.MonitoringDefinition.SalesTeam.SalesTeamInternalId)
                    ))
                {
                    // A null row means nothing qualified; value then stays null and is still
                    // cached below.
                    if (dataReaderRow != null)
                    {
                        value = dataReaderRow.GetIntValue("Reserved");
                    }
                }

                // Stored only after the query returned; if it throws, the cache is unchanged and
                // the next call tries again.
                _values.Add(product.ProductInternalId, value);
            }

            return _values[product.ProductInternalId];
        }
#endregion
    }
}
