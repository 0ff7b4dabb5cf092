/*
 * Provides a text monitoring column that shows a product's assortment status for the answer's
 * customer and sales team, taken from the Codelist entry whose key matches
 * TemporaryAssortmentProductRow.AssortmentStatus. GetValue and GetValueWithColor run the same
 * lookup, the second also returning the entry's color. GetSortingField returns correlated
 * subqueries for an outer query over Product, and GetFilterStatement builds conditions for an
 * outer query over TemporaryMonitoringAvailableProducts, so the caller must bind the parameters
 * those fragments name.
 */
using System;
using System.Globalization;
using System.Linq;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Monitorings.StaticColumns
{
    internal class AssortmentStatusStaticColumn : TextStaticColumn, IStaticColumnWithColor
    {
        private const string SortingStatement = @"
           from TemporaryAssortmentProductRow
                join Codelist as CodelistStatus
                  on CodelistStatus.CL_ID = @assortmentRowStatus
                 and CodelistStatus.CL_KEY = TemporaryAssortmentProductRow.AssortmentStatus 
          where TemporaryAssortmentProductRow.CustomerId = @customerIdForSorting
            and TemporaryAssortmentProductRow.SalesTeamId = @salesTeamIdForSorting
            and TemporaryAssortmentProductRow.ProductId = Product.PRD_ID ";

        private const string AssortmentStatusStatement = @"
         select CodelistStatus.CL_TParam as Name,
                CodelistStatus.CL_Color as Color
           from TemporaryAssortmentProductRow
                join Codelist as CodelistStatus
                  on CodelistStatus.CL_ID = @assortmentRowStatus
                 and CodelistStatus.CL_KEY = TemporaryAssortmentProductRow.AssortmentStatus 
          where TemporaryAssortmentProductRow.CustomerId = @customerInternalId
            and TemporaryAssortmentProductRow.SalesTeamId = @salesTeamInternalId
            and TemporaryAssortmentProductRow.ProductId = @productInternalId ";
        
        private const string SortingStatementForAssortmentStatus =
            @"
         (select (case when(CodelistStatus.CL_SeqNo is null) THEN 0
                       ELSE 1 
                  END) 
           from TemporaryAssortmentProductRow
                join Codelist as CodelistStatus
                  on CodelistStatus.CL_ID = @assortmentRowStatus
                 and CodelistStatus.CL_KEY = TemporaryAssortmentProductRow.AssortmentStatus 
          where TemporaryAssortmentProductRow.CustomerId = @customerIdForSorting
            and TemporaryAssortmentProductRow.SalesTeamId = @salesTeamIdForSorting
            and TemporaryAssortmentProductRow.ProductId = Product.PRD_ID ) desc, 
         (select substr('0000000000'||coalesce(CodelistStatus.CL_SeqNo,''), -10, 10)|| '_' || CodelistStatus.CL_TParam 
           from TemporaryAssortmentProductRow
                join Codelist as CodelistStatus
                  on CodelistStatus.CL_ID = @assortmentRowStatus
                 and CodelistStatus.CL_KEY = TemporaryAssortmentProductRow.AssortmentStatus 
          where TemporaryAssortmentProductRow.CustomerId = @customerIdForSorting
            and TemporaryAssortmentProductRow.SalesTeamId = @salesTeamIdForSorting
            and TemporaryAssortmentProductRow.ProductId = Product.PRD_ID )";

        /// <summary>
        /// True when the product's assortment row has one of the chosen statuses;
        /// GetAssortmentStatusFilterStatement fills the in-list placeholder with literals and the
        /// caller binds both parameters.
        /// </summary>
        private const string OnlyProductsWithAssortmentStatusWithoutOperatorStatement =
            @"exists (select 1
                    from TemporaryAssortmentProductRow as TmpAssortmentProductRow
                    where TmpAssortmentProductRow.CustomerId = @textStaticColumnCusId
                      and TmpAssortmentProductRow.SalesTeamId = @textStaticColumnStId
                      and TmpAssortmentProductRow.ProductId = TemporaryMonitoringAvailableProducts.ProductID 
                      and TmpAssortmentProductRow.AssortmentStatus in (%ANSWERSMACRO%)
                   )";

        /// <summary>
        /// Answered means an assortment row exists for the product and its status is not null.
        /// </summary>
        private const string OnlyAnsweredByStaticColumnWithoutOperatorStatement =
            @"exists (select 1 from TemporaryAssortmentProductRow 
                      where TemporaryAssortmentProductRow.CustomerId = @textStaticColumnCusId
                        and TemporaryAssortmentProductRow.SalesTeamId = @textStaticColumnStId
                        and TemporaryAssortmentProductRow.ProductId = TemporaryMonitoringAvailableProducts.ProductID                   
                        and TemporaryAssortmentProductRow.AssortmentStatus is not null)";

        /// <summary>
        /// Not answered covers both a missing assortment row and a row whose status is null.
        /// </summary>
        private const string OnlyNotAnsweredByStaticColumnWithoutOperatorStatement =
            @"(not exists (select 1 from TemporaryAssortmentProductRow
                                 where TemporaryAssortmentProductRow.CustomerId = @textStaticColumnCusId
                                   and TemporaryAssortmentProductRow.SalesTeamId = @textStaticColumnStId
                                   and TemporaryAssortmentProductRow.ProductId = TemporaryMonitoringAvailableProducts.ProductID)
          or exists (select 1 from TemporaryAssortmentProductRow
                                 where TemporaryAssortmentProductRow.CustomerId = @textStaticColumnCusId
                                   and TemporaryAssortmentProductRow.SalesTeamId = @textStaticColumnStId
                                   and TemporaryAssortmentProductRow.ProductId = TemporaryMonitoringAvailableProducts.ProductID
                                   and TemporaryAssortmentProductRow.AssortmentStatus is null))";

        internal AssortmentStatusStaticColumn(int monitoringId, int monitoringRowId) : base(monitoringId, monitoringRowId)
        {
        }
        public override MonitoringStaticColumnType StaticColumnType => MonitoringStaticColumnType.AssortmentStatus;
        internal override string GetSortingField()
        {
            return SortingStatementForAssortmentStatus;
        }

        /// <summary>
        /// Either part may be null: an empty answer array adds no status condition and a null
        /// isAnswered adds no answered condition; CreateFilterStatementWithOrOperator joins what
        /// remains.
        /// </summary>
        internal override string GetFilterStatement(string[] answer, bool? isAnswered) 
        {
            string assortmentStatusStatement = GetAssortmentStatusFilterStatement(answer);
            string isAnsweredStatement = GetAnsweredQuestionStatement(isAnswered);
            return CreateFilterStatementWithOrOperator(assortmentStatusStatement, isAnsweredStatement);
        }

        /// <summary>
        /// Returns the status name, or null when no row matches; passing the codelist id keeps the
        /// join to AssortmentRowStatus entries.
        /// </summary>
        internal override string GetValue(Product product, HistoricalMonitoringAnswerStorageProxy historicalMonitoringAnswerStorageProxy)
        {
            string result = null;
            using (var row = DatabaseContext.Current.Database.ExecuteQueryTopOne(AssortmentStatusStatement, true,
                new DbParameter[]
                {
                    new DbIntParameter("@productInternalId", product.ProductInternalId),
                    new DbIntParameter("@customerInternalId", historicalMonitoringAnswerStorageProxy.MonitoringAnswer.Customer.CustomerInternalId),
                    new DbIntParameter("@salesTeamInternalId", historicalMonitoringAnswerStorageProxy.MonitoringAnswer.MonitoringDefinition.SalesTeam.SalesTeamInternalId),
                    new DbIntParameter("@assortmentRowStatus", (int)CodelistItemId.AssortmentRowStatus)
                }))
            {
                if (row != null) {
                    result = row.GetStringValue("Name", true);
                }
            }
            return result;
        }

        /// <summary>
        /// Same query as GetValue, giving the name as Item1 and the color as Item2, or null instead
        /// of a tuple when no row matches.
        /// </summary>
        public Tuple<string, string> GetValueWithColor(Product product, HistoricalMonitoringAnswerStorageProxy historicalMonitoringAnswerStorageProxy)
        {
            Tuple<string, string> result = null;
            using (var row = DatabaseContext.Current.Database.ExecuteQueryTopOne(AssortmentStatusStatement, true,
                new DbParameter[]
                {
                    new DbIntParameter("@productInternalId", product.ProductInternalId),
                    new DbIntParameter("@customerInternalId", historicalMonitoringAnswerStorageProxy.MonitoringAnswer.Customer.CustomerInternalId),
                    new DbIntParameter("@salesTeamInternalId", historicalMonitoringAnswerStorageProxy.MonitoringAnswer.MonitoringDefinition.SalesTeam.SalesTeamInternalId),
                    new DbIntParameter("@assortmentRowStatus", (int)CodelistItemId.AssortmentRowStatus)

                }))
            {
                if (row != null)
                {
                    result = new Tuple<string, string>(row.GetStringValue("Name", true), row.GetStringValue("Color", true));
                }
            }

            return result;
        }
        
        /// <summary>
        /// Each answer becomes a SQL literal and the literals are joined with commas, e.g. 3, A'B
        /// and 'X' give 3, 'A''B', 'X'. An empty array returns null, and a null array makes Any
        /// throw ArgumentNullException.
        /// </summary>
        private static string GetAssortmentStatusFilterStatement(string[] answer)
        {
            string filterStatement = null;
            if (answer.Any())
            {
                filterStatement = OnlyProductsWithAssortmentStatusWithoutOperatorStatement.Replace(AnswersMacro,
                    string.Join(", ", answer.Select(ToSqlLiteral)));
            }

            return filterStatement;
        }

        /// <summary>
        /// Integers accepted by long.TryParse, which with NumberStyles.Integer allows a sign and
        /// surrounding spaces, are emitted bare and trimmed, so ' 42 ' becomes 42. A value already
        /// in quotes whose inner quotes are all doubled, such as 'O''Neil', is kept as is. Anything
        /// else, null included, is quoted with each quote doubled: O'Neil becomes 'O''Neil' and
        /// null becomes ''.
        /// </summary>
        private static string ToSqlLiteral(string value)
        {
            if (value != null && long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out _))
            {
                return value.Trim();
            }
            if (value != null && value.Length >= 2 && value[0] == '\'' && value[value.Length - 1] == '\''
                && !value.Substring(1, value.Length - 2).Replace("''", string.Empty).Contains("'"))
            {
                return value;
            }
            return "'" + (value ?? string.Empty).Replace("'", "''") + "'";
        }
        
        /// <summary>
        /// Null leaves the answered state unfiltered; true and false pick the answered and
        /// not-answered conditions.
        /// </summary>
        private string GetAnsweredQuestionStatement(bool? isAnswered)
        {
            string filterStatement = null;
            if (isAnswered != null)
            {
                if (isAnswered.Value)
                {
                    filterStatement = OnlyAnsweredByStaticColumnWithoutOperatorStatement;
                }
                else
                {
                    filterStatement = OnlyNotAnsweredByStaticColumnWithoutOperatorStatement;
                }
            }
            return filterStatement;
        }
    }
}
