/*
 * Looks up, for a product, the codelist text parameter that its currently valid assortment ranking
 * row for a sales team points to, and offers the same lookup as a SQL sorting expression.
 * Subclasses supply a codelist id and a SQL column expression, which are pasted into the query
 * text in place of two macros before it runs. GetValue queries once per product internal id and
 * keeps the answer, null included, in a per-instance dictionary. GetSortingField returns SQL for
 * an outer query that has Product in scope and binds the sorting parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Monitorings.StaticColumns
{
	internal abstract class AssortmentRankingRowCodelistStaticColumn : TextStaticColumn
	{
        /// <summary>
        /// Cache from product internal id to codelist text; a null entry marks a product already
        /// queried without a result. The key ignores sales team and date, so the first answer found
        /// for a product is returned for the instance's lifetime.
        /// </summary>
        private readonly Dictionary<int, String> _values;
        /// <summary>
        /// Codelist id that replaces the CL_ID macro, written into the SQL as its decimal text.
        /// </summary>
        private readonly int _assortmentRankingRowCodelist;
        /// <summary>
        /// Replaces the CL_Key macro verbatim and unquoted, so the codelist key is compared with
        /// whatever SQL expression the subclass passes, such as a row column, not with a literal.
        /// </summary>
        private readonly String _assortmentRankingRowCodelistStatement;

        public AssortmentRankingRowCodelistStaticColumn(int monitoringId, int monitoringRowId, int assortmentRankingRowCodelist, String assortmentRankingRowCodelistStatement)
            : base(monitoringId, monitoringRowId)
        {
            _values = new Dictionary<int, String>();
            _assortmentRankingRowCodelist = assortmentRankingRowCodelist;
            _assortmentRankingRowCodelistStatement = assortmentRankingRowCodelistStatement;
        }

        /// <summary>
        /// Each macro token occurs twice in the sorting statement and once in the value statement;
        /// string Replace swaps every occurrence.
        /// </summary>
        private const String MacroForCodelistsClId = "%MACRO_CLID_CODELSITS%";
        private const String MacroForCodelistsClKey = "%MACRO_CLKEY_CODELSITS%";
        private const String CodelistsStatement = @"
          select (select Codelist.CL_TParam 
                    from Codelist
                   where Codelist.CL_ID = %MACRO_CLID_CODELSITS%
                     and Codelist.CL_Key = %MACRO_CLKEY_CODELSITS%) as CodeList ";
        /// <summary>
        /// Two sort keys, each a subquery correlated on the outer Product.PRD_ID: the case
        /// expression is 1 when the lookup yields null (no qualifying row or no codelist entry) and
        /// 0 otherwise, so ascending order puts such products last; the second key orders the rest
        /// by the codelist text.
        /// </summary>
        private const String SortingStatementForAssortmentRank = @"
      (case when((
          select (select Codelist.CL_TParam 
                    from Codelist
                   where Codelist.CL_ID = %MACRO_CLID_CODELSITS%
                     and Codelist.CL_Key = %MACRO_CLKEY_CODELSITS%) as CodeList  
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
           where AssortmentRankingRow.PRD_ID = Product.PRD_ID) is null) THEN 1 ELSE 0 END), (
          select (select Codelist.CL_TParam 
                    from Codelist
                   where Codelist.CL_ID = %MACRO_CLID_CODELSITS%
                     and Codelist.CL_Key = %MACRO_CLKEY_CODELSITS%) as CodeList  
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
        /// Finds the product's ranking row in an assortment of the sales team valid today, with a
        /// 'Final' ranking and a 'Consolidated' header, then maps its key through the codelist.
        /// date() compares by day; missing bounds never exclude a row.
        /// </summary>
        private const String AssortmentRankingRowStatement = @"
          select (select Codelist.CL_TParam 
                    from Codelist
                   where Codelist.CL_ID = %MACRO_CLID_CODELSITS%
                     and Codelist.CL_Key = %MACRO_CLKEY_CODELSITS%) as CodeList 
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
            // For the first subclass both subqueries become CL_ID = 1540 and CL_Key =
            // AssortmentRankingRow.ARR_CL1; the result is SQL text, so nothing is cached here.
            return SortingStatementForAssortmentRank
                .Replace(MacroForCodelistsClId, _assortmentRankingRowCodelist.ToString())
                .Replace(MacroForCodelistsClKey, _assortmentRankingRowCodelistStatement);
        }

        /// <summary>
        /// Returns the codelist text for the product under the monitoring definition's sales team
        /// at CurrentDateTime, or null when nothing qualifies.
        /// </summary>
        internal override String GetValue(Product product, HistoricalMonitoringAnswerStorageProxy historicalMonitoringAnswerStorageProxy)
        {
            // Only a cache miss reaches the database.
            if (!_values.ContainsKey(product.ProductInternalId))
            {
                String value = null;
                using (
                    DbDataReaderRow dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(
                        AssortmentRankingRowStatement
                        .Replace(MacroForCodelistsClId, _assortmentRankingRowCodelist.ToString())
                        .Replace(MacroForCodelistsClKey, _assortmentRankingRowCodelistStatement),
                        true,
                        new DbIntParameter("@productInternalId", product.ProductInternalId),
                        new DbDateTimeParameter("@currentDateTime", CurrentDateTime.Instance.Get()),
                        new DbIntParameter("@salesTeamInternalId", historicalMonitoringAnswerStorageProxy.MonitoringAnswer.MonitoringDefinition.SalesTeam.SalesTeamInternalId)
                        ))
                {
                    // A null row means nothing qualified, so value stays null and is still cached.
                    if (dataReaderRow != null)
                    {
                        value = dataReaderRow.GetStringValue("CodeList", true);
                    }
                }

                // Runs only after the query returned; if it throws, nothing is stored and the next
                // call retries.
                _values.Add(product.ProductInternalId, value);
            }

            return _values[product.ProductInternalId];
        }
#endregion
    }
}
